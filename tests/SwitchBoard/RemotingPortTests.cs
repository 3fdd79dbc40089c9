/*
 * Tests changing the three remoting ports through the switchboard. Apply types new ports into a
 * loaded form and reads them back, CheckValues validates them, and Master on a worker thread
 * switches the config files, the antispam URL registry values and the services. Ports and
 * ConfigFiles re-read the saved port list on every call, so comparing results before and after
 * shows whether anything moved. The rule tests run RemotingPort.Switch over six XPath shapes on
 * temp files and check Available's free-port suggestion. Paths are relative to the current
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MEC.Configuration.Base;
using MECSwitchBoard;
using Microsoft.Win32;
using Xunit;

namespace Tests.SwitchBoard
{
    public class RemotingPortTests : IClassFixture<StandInInstall>
    {
        private const string AS_CONFIG = @"SOFTWARE\LANDETRO\MailEssentials\Antispam\Config";
        /// <summary>
        /// The four antispam URL values that hold the Attendant port.
        /// </summary>
        private static readonly string[] UrlValues = { "pftrainingurl", "pftrainurlews", "tickmanurl", "notifhlpurl" };

        public RemotingPortTests(StandInInstall install)
        {
        }

        private static int[] Ports()
        {
            return new RemotingPorts().Load().PortList.Select(p => p.Port).ToArray();
        }

        private static string[] ConfigFiles()
        {
            // Backslashes become forward slashes, and listed files that don't exist are dropped.
            return new RemotingPorts().Load().ConfigFileList.Select(f => f.Replace('\\', '/')).Where(File.Exists).ToArray();
        }

        // The window loaded as the program loads it, the ports typed in and read back as Apply does.
        private static Operations Apply(SwitchBoardForm form, params int[] ports)
        {
            Settings settings = StandInInstall.Load(form);
            // Ports come in the order backend, Attendant, AV updater, matching the PortList
            // indexes the tests compare.
            form.txtBxPortBackend.Text = ports[0].ToString();
            form.txtBxPortAttend.Text = ports[1].ToString();
            form.txtBxPortAVUpdater.Text = ports[2].ToString();
            settings.Read();
            // The flag starts true, so a false afterwards can only come from Master.
            form.RemotingPortSwitchSuccess = true;
            return new Operations((Options)StandInInstall.Field(form, "opt"), form.hlp, new List<string> { "MECAttendant", "MECAVUpdater" },
                (UIModeSettings)StandInInstall.Field(form, "uiSettings"), (IISVirtualDirectory.IISVirDir)StandInInstall.Field(form, "iisVirDir"), (RemoteDirectory)StandInInstall.Field(form, "remoteDir"), form);
        }

        private static void Master(Operations op)
        {
            Thread worker = new Thread(() => op.Master(true)) { IsBackground = true };
            worker.Start();
            // Two minutes for switching the files and registry and handling the two services.
            Assert.True(worker.Join(120000));
        }

        private static string[] Registry()
        {
            // OpenSubKey returns null when the key is missing, and GetValue then throws.
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AS_CONFIG))
            {
                return UrlValues.Select(v => (string)key.GetValue(v)).ToArray();
            }
        }

        // CheckValues with the message box it shows closed; returns the box's text.
        private static string Rejected(Operations op)
        {
            // Closes the first open form with a private msgbox_text field, keeps its text, and
            // asserts that CheckValues refused.
            string text = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        FieldInfo msg = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (msg != null)
                        {
                            text = (string)msg.GetValue(f);
                            f.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                Assert.False(op.CheckValues());
            }
            return text;
        }

        [Fact]
        public void AttendantPortSwitchMovesFilesRegistryAndService()
        {
            int[] ports = Ports();
            // A port not in use, so CheckValues accepts it as the new Attendant port.
            int port = StandInInstall.FreePort();
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                Operations op = Apply(form, ports[0], port, ports[2]);
                Assert.True(op.CheckValues());
                Master(op);
                Assert.True(form.RemotingPortSwitchSuccess);
            }

            Assert.Equal(port, Ports()[1]);
            // All four files must hold the new port as ":port/", and no listed config file may
            // still hold ":" followed by the old Attendant port.
            Assert.All(new[] { "MECSwitchBoard.exe.config", "MEC.Services.config", "WwwConf/web.config", "e2k7wiz.exe.config" },
                f => Assert.Contains(":" + port + "/", File.ReadAllText(f)));
            foreach (string file in ConfigFiles())
            {
                Assert.DoesNotContain(":" + ports[1], File.ReadAllText(file));
            }
            // The Attendant's own config also carries the new port as a port attribute.
            Assert.Contains("port=\"" + port + "\"", File.ReadAllText(ConfigFiles().Single(f => f.StartsWith("Attendant"))));
            Assert.All(Registry(), url => Assert.StartsWith("tcp://localhost:" + port + "/", url));
            IRemotingHelper helper = (IRemotingHelper)new MEC.RemotingActivator().GetObject(typeof(IRemotingHelper));
            // A remoting call after the switch must still succeed and report IsLocalAD false.
            Assert.False(helper.GetADSettings().IsLocalAD);
        }

        [Fact]
        public void PortInUseOutOfRangeOrDuplicateIsRefusedAndNothingChanges()
        {
            int[] ports = Ports();
            string before = File.ReadAllText("MEC.Services.config");
            // The listener keeps a free port open so that it counts as in use.
            TcpListener holder = new TcpListener(IPAddress.Any, StandInInstall.FreePort());
            holder.Start();
            try
            {
                int held = ((IPEndPoint)holder.LocalEndpoint).Port;
                using (SwitchBoardForm form = new SwitchBoardForm())
                {
                    Operations op = Apply(form, ports[0], held, ports[2]);
                    // A held port gives the availability message with that port and Available's
                    // suggestion; 80 gives the range message, and repeating the backend port gives
                    // the duplicate message. CheckValues refuses each one, and afterwards the
                    // ports and MEC.Services.config must be unchanged.
                    Assert.Equal(string.Format(MECSwitchBoard.Properties.Resources.MSG_RPort_Avail_Err, held, new RemotingPort().Available(held)), Rejected(op));
                    Options opt = (Options)StandInInstall.Field(form, "opt");
                    opt.RemotingPorts[1] = 80;
                    Assert.Equal(MECSwitchBoard.Properties.Resources.MSG_RPort_Range_Err, Rejected(op));
                    opt.RemotingPorts[1] = ports[0];
                    Assert.Equal(MECSwitchBoard.Properties.Resources.MSG_RPort_Duplicate_Err, Rejected(op));
                }
            }
            finally
            {
                holder.Stop();
            }
            Assert.Equal(ports, Ports());
            Assert.Equal(before, File.ReadAllText("MEC.Services.config"));
        }

        [Fact]
        public void SwitchFailingPartWayRestoresFilesAndRegistry()
        {
            int[] ports = Ports();
            string[] files = ConfigFiles();
            string[] before = files.Select(File.ReadAllText).ToArray();
            // The last URL value is no URL: the switch fails after the files and the other three values were switched.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + AS_CONFIG, "notifhlpurl", "none");
            // Registry state taken after the bad value is written, so a restore must bring back
            // "none".
            string[] registry = Registry();
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                Master(Apply(form, ports[0], StandInInstall.FreePort(), ports[2]));
                Assert.False(form.RemotingPortSwitchSuccess);
            }
            string[] after = Registry();
            // Puts the URL back in the tcp form of the other values, on the original Attendant
            // port, before the assertions run.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + AS_CONFIG, "notifhlpurl", "tcp://localhost:" + ports[1] + "/NotificationHelper.rem");

            // The files, the registry values and the port list must all match their state from
            // before Master.
            Assert.Equal(before, files.Select(File.ReadAllText).ToArray());
            Assert.Equal(registry, after);
            Assert.Equal(ports, Ports());
        }
    }

    public class RemotingPortRuleTests
    {
        [Fact]
        public void SwitchReplacesTheOldPortOnlyInEachOfTheSixShapes()
        {
            string config = Path.GetTempFileName(), services = Path.GetTempFileName();
            // 1111 occurs six times across the two files, once per shape, and must all become
            // 3333. 2222 occurs four times and must be left alone, as must the plain value 7.
            File.WriteAllText(config, "<configuration><appSettings><add key='a' value='tcp://h:1111/A.rem' /><add key='b' value='tcp://h:2222/B.rem' /><add key='c' value='7' /></appSettings>" +
                "<system.runtime.remoting><application><client url='tcp://h:1111'><wellknown url='tcp://h:1111/C.rem' /><wellknown url='tcp://h:2222/D.rem' />" +
                "<channels><channel port='1111' /></channels></client><channels><channel port='1111' /><channel port='2222' /></channels></application></system.runtime.remoting></configuration>");
            File.WriteAllText(services, "<RemotingClientSettings xmlns='urn:x'><Component><URL>tcp://h:1111/E.rem</URL></Component><Component><URL>tcp://h:2222/F.rem</URL></Component></RemotingClientSettings>");
            RemotingPort rp = new RemotingPort();
            // Both files get all six calls, although most shapes match nothing in the other file's
            // layout.
            foreach (string file in new[] { config, services })
            {
                rp.Switch(file, "//system.runtime.remoting/application/client/wellknown[@url]", "url", 1111, 3333, false);
                rp.Switch(file, "//system.runtime.remoting/application/client[@url]", "url", 1111, 3333, false);
                rp.Switch(file, "//system.runtime.remoting/application/channels/channel[@port]", "port", 1111, 3333, false);
                rp.Switch(file, "//system.runtime.remoting/application/client/channels/channel[@port]", "port", 1111, 3333, false);
                // true only for the namespaced services file, whose XPath uses the xns prefix.
                rp.Switch(file, "xns:RemotingClientSettings/xns:Component/xns:URL", "url", 1111, 3333, true);
                rp.Switch(file, "//appSettings/add[@value]", "value", 1111, 3333, false);
            }
            string c = File.ReadAllText(config), s = File.ReadAllText(services);
            File.Delete(config);
            File.Delete(services);

            Assert.DoesNotContain("1111", c + s);
            // Split length minus one counts occurrences: exactly six 3333s and four 2222s.
            Assert.Equal(6, (c + s).Split(new[] { "3333" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(4, (c + s).Split(new[] { "2222" }, StringSplitOptions.None).Length - 1);
            // The single-quoted input is written back with double quotes.
            Assert.Contains("value=\"tcp://h:3333/A.rem\"", c);
            Assert.Contains("url=\"tcp://h:3333/C.rem\"", c);
            Assert.Contains("<URL>tcp://h:3333/E.rem</URL>", s);
        }

        [Fact]
        public void AvailableSuggestsAFreePortFrom9030WhenThePortIsHeld()
        {
            // Port 0 lets the system pick a free port, which the listener then holds.
            TcpListener holder = new TcpListener(IPAddress.Any, 0);
            holder.Start();
            try
            {
                int held = ((IPEndPoint)holder.LocalEndpoint).Port;
                int suggested = new RemotingPort().Available(held);
                // For a held port Available suggests another at or above 9030. A free port comes
                // back unchanged, and 0 gives -1.
                Assert.True(suggested >= 9030 && suggested != held);
                Assert.Equal(suggested, new RemotingPort().Available(suggested));
                Assert.Equal(-1, new RemotingPort().Available(0));
            }
            finally
            {
                holder.Stop();
            }
        }
    }
}
