/*
 * Tests switching mail processing on and off through Operations.Master and the PSCall agent check.
 * Also covered are the wizard-exit handler and two helpers of the older setup path, MECProcesses
 * token resolution and IniFile. The transport agents are observed through an XML file under
 * MEC_STANDINS, whose Enabled attributes for four agent identities the tests read. One test edits
 * that file and then writes it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using MECSwitchBoard;
using Xunit;

namespace Tests.SwitchBoard
{
    public class ProcessingTests : IClassFixture<StandInInstall>
    {
        /// <summary>
        /// The order here sets the order of the values AgentStates returns.
        /// </summary>
        private static readonly string[] Agents = { "LandetroAsRtSubmittedAgent", "LandetroAsRtRoutedAgent", "LandetroAvRoutingAgent", "LandetroMeSmtpAgent" };
        private readonly string m_agentsFile = Path.Combine(System.Environment.GetEnvironmentVariable("MEC_STANDINS"), "transport-agents.xml");

        public ProcessingTests(StandInInstall install)
        {
        }

        private string[] AgentStates()
        {
            XElement doc = XElement.Load(m_agentsFile);
            // Single throws if an agent identity is missing from the file or appears more than
            // once.
            return Agents.Select(a => doc.Elements().Single(e => (string)e.Attribute("Identity") == a).Attribute("Enabled").Value).ToArray();
        }

        // The Helpers as Settings.Load leaves them, on the Attendant's current port.
        private static Helpers Hlp()
        {
            Helpers hlp = new Helpers();
            // PortList[1] is the same index the port tests type into the Attendant box.
            hlp.AttendantServicePort = new RemotingPorts().Load().PortList[1].Port;
            hlp.ExchangeInstalled = hlp.SetExchangeInstalled();
            return hlp;
        }

        private static void Master(SwitchBoardForm form, Helpers hlp, bool enable)
        {
            Options opt = new Options();
            // Enable and disable flags are set as opposites for both products, so one call turns
            // everything on or everything off.
            opt.EnableMEProcessing = opt.EnableMSECProcessing = enable;
            opt.DisableMEProcessing = opt.DisableMSECProcessing = !enable;
            Operations op = new Operations(opt, hlp, new List<string> { "MSExchangeTransport" }, null, null, null, form);
            // On a worker thread as in the program; an error message box would keep it from ending.
            Thread worker = new Thread(() => op.Master(false)) { IsBackground = true };
            worker.Start();
            // A false Join after a minute means Master did not finish.
            Assert.True(worker.Join(60000));
        }

        [Fact]
        public void DisableAndEnableProcessingSwitchTheFourAgents()
        {
            Helpers hlp = Hlp();
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                Master(form, hlp, false);
                Assert.Equal(new[] { "false", "false", "false", "false" }, AgentStates());
                Master(form, hlp, true);
                Assert.Equal(new[] { "true", "true", "true", "true" }, AgentStates());
            }
        }

        [Fact]
        public void CheckAgentsIsFalseWhenOneProductAgentIsDisabledOnly()
        {
            PSCall ps = new PSCall(MSExchangeInstalled.Exchange2013);
            // With every agent enabled CheckAgents is true; disabling only the AV routing agent
            // makes it false, and the finally block restores the file.
            Assert.True(ps.CheckAgents());
            string saved = File.ReadAllText(m_agentsFile);
            try
            {
                File.WriteAllText(m_agentsFile, saved.Replace("\"LandetroAvRoutingAgent\" Enabled=\"true\"", "\"LandetroAvRoutingAgent\" Enabled=\"false\""));
                Assert.False(ps.CheckAgents());
            }
            finally
            {
                File.WriteAllText(m_agentsFile, saved);
            }
        }

        [Fact]
        public void WizardExitShowsTheStoredAccount()
        {
            Helpers hlp = Hlp();
            SelraNix.ML.MECS.IConfiguration cfg = hlp.GetAntiSpamConfigSrv();
            // The account is stored and refreshed before the form exists, so the label can only be
            // filled by reading it back.
            cfg.SetMoveToExchangeUsernamePassword("EXAMPLE\\mover", "pw");
            cfg.WriteRefresh();
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                System.IntPtr handle = form.Handle;
                form.HelpersProp = hlp;
                // The form gets the test's helpers and a fresh Settings in its private field
                // before MteExited is invoked with a null sender and null args.
                typeof(SwitchBoardForm).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new Settings(form));
                typeof(SwitchBoardForm).GetMethod("MteExited", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
                Assert.Equal("EXAMPLE\\mover", form.lbMtEUsername.Text);
            }
        }
    }

    public class PreExchange2007Tests
    {
        [Fact]
        public void ResolveReplacesTheTokensWithTheProductsFolders()
        {
            // Init takes the install folder and the two product folders. %PRODUCTDIR% becomes the
            // folder of the product asked for; %INSTALLDIR%, %MEDIR% and %MSECDIR% become the
            // first, second and third Init arguments.
            string xml = "<MECProcesses><EnableMSECIISx86><MECProcess><Command>%PRODUCTDIR%sinkadmin.exe</Command>" +
                "<Argument>/bind \"%INSTALLDIR%\" %MEDIR% %MSECDIR%</Argument></MECProcess></EnableMSECIISx86></MECProcesses>";
            MECProcesses p = (MECProcesses)new XmlSerializer(typeof(MECProcesses)).Deserialize(new StringReader(xml));
            p.Init("C:\\P\\", "C:\\P\\AS\\", "C:\\P\\ES\\");

            // For MSEC the command becomes C:\P\ES\sinkadmin.exe, and for ME it becomes
            // C:\P\AS\sinkadmin.exe.
            MECProcess r = p.Resolve(p.EnableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC).Single();
            Assert.Equal("C:\\P\\ES\\sinkadmin.exe", r.Command);
            Assert.Equal("/bind \"C:\\P\\\" C:\\P\\AS\\ C:\\P\\ES\\", r.Argument);
            Assert.Equal("C:\\P\\AS\\sinkadmin.exe", p.Resolve(p.EnableMSECIISx86, MECProcesses.GFIPRODUCT.ME).Single().Command);
            // A list absent from the XML resolves to no processes.
            Assert.Empty(p.Resolve(p.DisableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME));
        }

        [Fact]
        public void IniFileReadsSinkadminSections()
        {
            string path = Path.GetTempFileName();
            // Section names are matched without regard to case, so [onarrival] repeats
            // [OnArrival]. Reading BindingGUID there gives the first section's {B1}. Keys are
            // matched without case, spaces around '=' are dropped, and the ';' line is ignored.
            File.WriteAllText(path, "; sinks\r\n[OnArrival]\r\nBindingGUID = {B1}\r\nEventGUID={E1}\r\n\r\n[onarrival]\r\nBindingGUID={B2}\r\n[Routing]\r\nbindingguid={B3}\r\n");
            IniFile ini = new IniFile(path);
            // The file is deleted before any Read, so IniFile must take its content in the
            // constructor; the later IniFile on the missing path yields no sections.
            File.Delete(path);

            Assert.Equal(new[] { "OnArrival", "Routing" }, ini.GetSectionNames());
            Assert.Equal("{B1}", ini.Read("OnArrival", "BindingGUID"));
            Assert.Equal("{E1}", ini.Read("onarrival", "EventGUID"));
            Assert.Equal("{B3}", ini.Read("Routing", "BindingGUID"));
            Assert.Equal(string.Empty, ini.Read("Routing", "EventGUID"));
            Assert.Empty(new IniFile(path).GetSectionNames());
        }
    }
}
