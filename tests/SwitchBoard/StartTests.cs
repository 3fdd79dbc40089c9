/*
 * Installs the product once per test process into a temporary folder on three free ports, and
 * shares that install with every test class that asks for this fixture. The first fixture instance
 * runs the install script, sets the working folder to the product folder, configures remoting from
 * the config there and waits for the second port to accept connections. Later instances copy its
 * folder, ports and product folder and only reset the working folder. Load reproduces how the
 * window reads its settings. StartTests then checks what a load fills in, how a missing or broken
 * AD settings file is handled, and what the port check does when a port is taken.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using MECSwitchBoard;
using Xunit;

namespace Tests.SwitchBoard
{
    /// <summary>
    /// A stand-in install (stubs/Install/install.sh) on free ports in a folder of its own, the
    /// working folder set to its product folder and remoting configured from its SwitchBoard config.
    /// </summary>
    public class StandInInstall : IDisposable
    {
        /// <summary>
        /// A new GUID gives each run its own folder; later instances replace this value with the
        /// shared root.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "sb-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction so Dispose can give the caller back its working folder.
        /// </summary>
        private readonly string m_oldFolder = Environment.CurrentDirectory;
        /// <summary>
        /// These three ports go to the install script as a space-separated list in MEC_PORTS; the
        /// constructor waits on the one at index 1.
        /// </summary>
        internal readonly int[] Ports = { FreePort(), FreePort(), FreePort() };

        // Remoting's client types can be registered once a process only: one install serves every class of the run.
        private static StandInInstall s_shared;

        public StandInInstall()
        {
            // A later instance reuses the first one's folder and ports and only sets the working
            // folder again, which an earlier Dispose may have changed back.
            if (s_shared != null)
            {
                m_root = s_shared.m_root;
                Ports = s_shared.Ports;
                ProductFolder = s_shared.ProductFolder;
                Environment.CurrentDirectory = ProductFolder;
                return;
            }
            // Set before the script runs, so the cleanup hooks and later instances see this
            // instance.
            s_shared = this;
            // Remove is hooked to both unload and exit; its Directory.Exists check makes the
            // second call return at once.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Remove();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Remove();
            // Two levels above the test output folder is the base that the script path is built
            // from.
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Format("\"{0}/stubs/Install/install.sh\" \"{1}\"", repo, m_root));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MEC_PORTS"] = string.Join(" ", Ports);
            // The script is given whatever MONO_REGISTRY_PATH holds in this process.
            psi.EnvironmentVariables["MEC_REGISTRY"] = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            using (Process install = Process.Start(psi))
            {
                install.WaitForExit();
                // A failing script fails the first test that builds the fixture.
                Assert.Equal(0, install.ExitCode);
            }
            // Later code finds the hosts folder through MEC_STANDINS, for example iis.xml in the
            // UI mode tests.
            Environment.SetEnvironmentVariable("MEC_STANDINS", Path.Combine(m_root, "hosts"));
            // ProductFolder ends in a slash; tests compare it with QuarStorePathLoad as is.
            ProductFolder = Path.Combine(m_root, "MailEssentials") + "/";
            Environment.CurrentDirectory = ProductFolder;
            // The relative file name resolves against the working folder, which is why that folder
            // is set first.
            RemotingConfiguration.Configure("MECSwitchBoard.exe.config", false);
            // Up to 100 tries 200 ms apart, about 20 seconds; if the port never answers,
            // WaitForListener returns without failing.
            WaitForListener(Ports[1]);
        }

        internal string ProductFolder { get; private set; }

        public void Dispose()
        {
            // Only the working folder is given back; the install stays for other classes and is
            // removed at exit.
            Environment.CurrentDirectory = m_oldFolder;
        }

        private void Remove()
        {
            if (!Directory.Exists(m_root))
            {
                return;
            }
            // Services still running are stopped before the folder is deleted; services in any
            // other state are left as they are.
            foreach (string service in new[] { "MECBackend", "MECAttendant", "MECAVUpdater", "MSExchangeTransport", "SMTPSVC" })
            {
                using (ServiceController sc = new ServiceController(service))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                    }
                }
            }
            Directory.Delete(m_root, true);
        }

        // The window loaded as the program loads it (and reloads it after an Apply), on the Attendant's current
        // port: another class may have switched it, and the program then follows it, as here.
        internal static Settings Load(SwitchBoardForm form)
        {
            // Reading Handle creates the window's handle before Settings works with its controls.
            IntPtr handle = form.Handle;
            Settings settings = new Settings(form);
            settings.AttendantServicePort = new RemotingPorts().Load().PortList[1].Port;
            // Assert.True below fails the calling test if Load reports failure, so this helper
            // suits only loads expected to succeed.
            settings.ToggleFunctionsForRemoting(false);
            Assert.True(settings.Load());
            // Joining in 50 ms slices with DoEvents between keeps the UI thread handling messages
            // while the deferred thread finishes.
            Thread agentCheck = (Thread)Field(settings, "deferredWorkThread");
            while (!agentCheck.Join(50))
            {
                Application.DoEvents();
            }
            return settings;
        }

        internal static object Field(object o, string name)
        {
            // Reads a private instance field by name; an unknown name makes GetField return null
            // and this line throw.
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        internal static int FreePort()
        {
            // Binding port 0 asks the OS for an unused port; Stop releases it so the install can
            // bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void WaitForListener(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connect means the listener is up; the client is closed at once.
                    using (new TcpClient("localhost", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }

    public class StartTests : IClassFixture<StandInInstall>
    {
        private readonly StandInInstall m_install;

        public StartTests(StandInInstall install)
        {
            m_install = install;
        }

        [Fact]
        public void LoadOnLaidOutInstallAnswersTrueAndFillsOptions()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                StandInInstall.Load(form);

                Options opt = (Options)StandInInstall.Field(form, "opt");
                // The ports loaded into Options must match the ones RemotingPorts reads, in the
                // same order.
                Assert.Equal(new RemotingPorts().Load().PortList.Select(p => p.Port), opt.RemotingPortsLoad);
                Assert.Equal(MECuiModes.IISMODE, opt.UIModeLoad);
                Assert.True(opt.EnableDebugLoggingLoad && opt.KeepEmailCopyLoad && opt.FailedMailsNotifyLoad && opt.QuarStoreMatch);
                // At first the quarantine store sits in the product folder itself, trailing slash
                // included.
                Assert.Equal(m_install.ProductFolder, opt.QuarStorePathLoad);
                Assert.Equal("http://localhost/MailEssentials/Quarantine", opt.QuarStorePublicUrlLoad);
                Assert.Equal("dc1.example.local", form.txtBxRDirHost.Text);
                Assert.NotNull(form.picBoxProductProc.Image);
            }
        }

        [Fact]
        public void LoadWithoutADSettingsIsInLocalModeAndFailsOnAnUnreadableOne()
        {
            // Relative to the working folder, which the fixture sets to the product folder.
            string file = "Attendant/Data/ADSettings.xml";
            string saved = File.ReadAllText(file);
            try
            {
                File.Delete(file);
                using (SwitchBoardForm form = new SwitchBoardForm())
                {
                    StandInInstall.Load(form);
                    // With the file gone, the loaded AD settings must report local AD.
                    Assert.True(((RemoteDirectory)StandInInstall.Field(form, "remoteDir")).ADSettingsLoad.IsLocalAD);
                }

                // An unclosed tag makes the file unreadable as XML, and Load must then return
                // false rather than throw.
                File.WriteAllText(file, "<ADSettings");
                using (SwitchBoardForm form = new SwitchBoardForm())
                {
                    // The steps of StandInInstall.Load are repeated here because that helper
                    // asserts that Load succeeds.
                    IntPtr handle = form.Handle;
                    Settings settings = new Settings(form);
                    settings.AttendantServicePort = new RemotingPorts().Load().PortList[1].Port;
                    settings.ToggleFunctionsForRemoting(false);
                    Assert.False(settings.Load());
                }
            }
            finally
            {
                // The original file is written back even when an assertion fails, since other
                // classes share the install.
                File.WriteAllText(file, saved);
            }
        }

        [Fact]
        public void PortCheckStartsServicesAndFindsAPortHeldByAnotherProcess()
        {
            // Another listener holds the backend's port, index 0, on all interfaces before the
            // check runs.
            TcpListener holder = new TcpListener(IPAddress.Any, m_install.Ports[0]);
            holder.Start();
            try
            {
                RemotingPortsCheck rpc = new RemotingPortsCheck();

                // CheckState must return true even with the port taken, and must leave the Backend
                // and AVUpdater services running.
                Assert.True(rpc.CheckState());

                Assert.Equal(RemotingPortState.ServiceRunPortInUse, rpc.PortStateBackend);
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController("MECBackend").Status);
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController("MECAVUpdater").Status);
            }
            finally
            {
                holder.Stop();
            }
        }
    }
}
