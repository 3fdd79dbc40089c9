/*
 * Tests the switchboard's directory settings: the remote AD and LandetroDirectory test buttons,
 * Operations.RemoteDirEval and SetRemoteAD, the users management form, and LandetroDirectory's
 * change and port rules. The UI tests first create the form's window handle and fill the host,
 * port, user and password boxes. They then call private click handlers by reflection. MessageOf
 * closes whatever message box a call shows and returns its text, which is compared with the
 * resource strings. DirectoryTests snapshots the files it may change in its constructor and writes
 * them back in Dispose; xUnit builds one instance per test, so every test starts and ends with the
 * same files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using MEC.Configuration.Base;
using MECSwitchBoard;
using MECSwitchBoard.Properties;
using Xunit;

namespace Tests.SwitchBoard
{
    public class DirectoryTests : IClassFixture<StandInInstall>, IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly string[] WcfFiles = { "Data", "Attendant/Data", "Antispam/Data", "Backend/Data", "EmailSecurity/Data" };
        /// <summary>
        /// Remoting proxy used to seed and read back AD settings and user management outside the
        /// form.
        /// </summary>
        private readonly IRemotingHelper m_rh = (IRemotingHelper)new MEC.RemotingActivator().GetObject(typeof(IRemotingHelper));
        /// <summary>
        /// Eight files: WCFClientSettings.xml in each of the five data folders, plus web.config and
        /// two Attendant data files; all paths are relative to the current directory.
        /// </summary>
        private readonly string[] m_files = WcfFiles.Select(d => d + "/WCFClientSettings.xml").Concat(new[] { "WwwConf/web.config", "Attendant/Data/ADSettings.xml", "Attendant/Data/UserManagement.xml" }).ToArray();
        private readonly string[] m_saved;

        // The install is shared with other test classes: each test gives the files it changes back.
        public DirectoryTests(StandInInstall install)
        {
            // Index-aligned with m_files so Dispose can write each file back.
            m_saved = m_files.Select(File.ReadAllText).ToArray();
        }

        public void Dispose()
        {
            for (int i = 0; i < m_files.Length; i++)
            {
                File.WriteAllText(m_files[i], m_saved[i]);
            }
        }

        /// <summary>
        /// Calls a private instance method by name; an unknown name leaves GetMethod returning
        /// null, and the call then throws.
        /// </summary>
        internal static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, Private).Invoke(o, args);
        }

        // Runs act and answers the text of the message box it showed (closing it), or null.
        internal static string MessageOf(Action act)
        {
            // The timer runs on this thread's message loop, which a message box's own modal loop
            // keeps pumping. Forms are matched by the type name MessageBoxForm and read through
            // their private msgbox_text field. If act shows several boxes, the text of the last
            // one closed is returned.
            string text = null;
            using (Timer t = new Timer { Interval = 50 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        text = (string)f.GetType().GetField("msgbox_text", Private).GetValue(f);
                        f.Close();
                    }
                };
                t.Start();
                act();
            }
            return text;
        }

        /// <summary>
        /// values go in the order host, port, user, password; fewer than four throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void Fill(TextBox host, TextBox port, TextBox user, TextBox password, params string[] values)
        {
            host.Text = values[0];
            port.Text = values[1];
            user.Text = values[2];
            password.Text = values[3];
        }

        [Fact]
        public void RemoteADTestFailsOnAWrongPasswordAndApplySavesSettingsWebConfigAndUsers()
        {
            // Web.config authentication is reset to Windows mode and AD is switched off in user
            // management. The Forms mode and UsingActiveDirectory checked at the end can then only
            // come from SetRemoteAD.
            File.WriteAllText("WwwConf/web.config", Regex.Replace(File.ReadAllText("WwwConf/web.config"), "<authentication.*</authentication>", "<authentication mode=\"Windows\" />"));
            UserManagement um = m_rh.GetUserManagementObject();
            um.UsingActiveDirectory = false;
            m_rh.SaveUserManagementObject(um, false);
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                // Reading Handle forces the window to be created before its controls are filled
                // and clicked.
                IntPtr handle = form.Handle;
                Helpers hlp = new Helpers();
                RemoteDirectory dir = new RemoteDirectory(null, hlp);
                dir.Load();
                form.RemoteDirProp = dir;
                Fill(form.txtBxRDirHost, form.txtBxRDirPort, form.txtBxRDirUser, form.txtBxRDirPassword, "dc2.example.local", "389", "EXAMPLE\\administrator", "wrong");
                // The wrong password must give the failure message, and the right one typed over
                // it the pass message.
                Assert.Equal(Resources.MSG_RemoteDir_Settings_Fail, MessageOf(() => Call(form, "RemoteDirTest_Click", null, null)));
                form.txtBxRDirPassword.Text = "Passw0rd";
                Assert.Equal(Resources.MSG_RemoteDir_Settings_Pass, MessageOf(() => Call(form, "RemoteDirTest_Click", null, null)));

                // Only the helpers, directory and form are given to Operations; null means
                // SetRemoteAD showed no message box.
                Assert.Null(MessageOf(() => Call(new Operations(null, hlp, null, null, null, dir, form), "SetRemoteAD")));
            }
            Assert.Equal("dc2.example.local", m_rh.GetADSettings().RemoteAD.Server);
            XElement auth = XElement.Load("WwwConf/web.config").Descendants("authentication").Single();
            Assert.Equal("Forms", (string)auth.Attribute("mode"));
            Assert.Equal(FormsAuthValues.LOGIN_URL, (string)auth.Element("forms").Attribute("loginUrl"));
            Assert.True(m_rh.GetUserManagementObject().UsingActiveDirectory);
        }

        [Fact]
        public void LandetroDirectoryTestRefusesPlainADAndApplySavesTheWcfPortEverywhere()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                IntPtr handle = form.Handle;
                Helpers hlp = new Helpers();
                LandetroDirectory dir = new LandetroDirectory(null, hlp);
                dir.Load();
                form.RemoteDirProp = dir;
                form.txtBxLandetroDirWCFPort.Text = "8020";
                Fill(form.txtBxLandetroDirHost, form.txtBxLandetroDirPort, form.txtBxLandetroDirUser, form.txtBxLandetroDirPassword, "dc1.example.local", "389", "EXAMPLE\\administrator", "Passw0rd");
                // A plain AD account must fail the directory test. The next set of values is the
                // directory's own account, which SetRemoteAD then saves together with WCF port
                // 8020.
                Assert.Equal(Resources.MSG_LandetroDir_Settings_Fail, MessageOf(() => Call(form, "btnLandetroDirTest_Click", null, null)));
                Fill(form.txtBxLandetroDirHost, form.txtBxLandetroDirPort, form.txtBxLandetroDirUser, form.txtBxLandetroDirPassword, "directory.example.local", "389", "admin@directory", "Dir-Passw0rd");

                Assert.Null(MessageOf(() => Call(new Operations(null, hlp, null, null, null, dir, form), "SetRemoteAD")));
            }
            Assert.True(m_rh.GetADSettings().RemoteAD.IsLANDETRODirectory);
            // The host and port 8020 must appear in the Security endpoint of all five WCF client
            // settings files.
            Assert.All(WcfFiles, d => Assert.Contains("directory.example.local:8020/Security", File.ReadAllText(d + "/WCFClientSettings.xml")));
        }

        [Fact]
        public void LandetroDirectoryPortsThatAreNoNumberAreTestedAndRefusedAsOutOfRange()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                IntPtr handle = form.Handle;
                LandetroDirectory dir = new LandetroDirectory(null, new Helpers());
                dir.Load();
                form.RemoteDirProp = dir;
                // No helpers are needed here, since only RemoteDirEval is called on this
                // Operations.
                Operations op = new Operations(null, null, null, null, null, dir, form);
                bool ok = true;
                // Case one is a valid LDAP port with an empty WCF port; case two is a non-numeric
                // LDAP port with a valid WCF port. The test button passes the first and fails the
                // second, and RemoteDirEval refuses both with the port range message.
                foreach (string[] ports in new[] { new[] { "389", "" }, new[] { "x", "8020" } })
                {
                    form.txtBxLandetroDirWCFPort.Text = ports[1];
                    Fill(form.txtBxLandetroDirHost, form.txtBxLandetroDirPort, form.txtBxLandetroDirUser, form.txtBxLandetroDirPassword, "directory.example.local", ports[0], "admin@directory", "Dir-Passw0rd");
                    Assert.Equal(ports[1] == "" ? Resources.MSG_LandetroDir_Settings_Pass : Resources.MSG_LandetroDir_Settings_Fail,
                        MessageOf(() => Call(form, "btnLandetroDirTest_Click", null, null)));
                    // After the test button the directory settings must not be marked as local AD.
                    Assert.False(dir.ADSettings.IsLocalAD);
                    Assert.Equal(Resources.MSG_RemoteDir_PortRange_Err, MessageOf(() => ok = (bool)Call(op, "RemoteDirEval")));
                    Assert.False(ok);
                }
            }
        }

        /// <summary>
        /// Each row breaks one rule: port 0 gives the range message, a host of a single space gives
        /// the server message, and an empty password gives the credentials message.
        /// </summary>
        [Theory]
        [InlineData("dc1.example.local", "0", "a", "p", "MSG_RemoteDir_PortRange_Err")]
        [InlineData(" ", "389", "a", "p", "MSG_RemoteDir_Server_Err")]
        [InlineData("dc1.example.local", "389", "a", "", "MSG_RemoteDir_Credentials_Err")]
        public void RemoteDirEvalRefusesWithItsMessage(string host, string port, string user, string password, string message)
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                IntPtr handle = form.Handle;
                RemoteDirectory dir = new RemoteDirectory(null, null);
                // The loaded settings field is given the same object as the current settings, so
                // the directory starts from an empty RemoteAD before updateADSettings copies the
                // text boxes into it.
                dir.SetADSettings(new ADSettings { RemoteAD = new RemoteAD() });
                typeof(RemoteDirectory).GetField("adSettingsLoad", Private).SetValue(dir, dir.ADSettings);
                Fill(form.txtBxRDirHost, form.txtBxRDirPort, form.txtBxRDirUser, form.txtBxRDirPassword, host, port, user, password);
                dir.updateADSettings(form);
                Operations op = new Operations(null, null, null, null, null, dir, form);

                bool ok = true;
                Assert.Equal(Resources.ResourceManager.GetString(message), MessageOf(() => ok = (bool)Call(op, "RemoteDirEval")));
                Assert.False(ok);
            }
        }

        [Fact]
        public void UsersFormSavesOnOKOnlyAndGivesTheWindowBack()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                IntPtr handle = form.Handle;
                // The Cancel pass runs first, then the OK pass. Each adds carol and dave, removes
                // carol, and closes the form; only the OK pass may save dave, and carol is never
                // saved.
                foreach (bool ok in new[] { false, true })
                {
                    // EnableACLBtn is cleared before each pass, so the enabled OK button and tab
                    // control checked later show the users form gave the window back.
                    form.EnableACLBtn = false;
                    UsersManagementForm users = new UsersManagementForm(form, new Helpers()) { SmtpMode = ok };
                    users.Show();
                    Func<string, Control> c = name => (Control)typeof(UsersManagementForm).GetField(name, Private).GetValue(users);
                    ListBox list = (ListBox)c("lstUsers");
                    foreach (string name in new[] { "carol", "dave" })
                    {
                        c("txtBxUser").Text = name;
                        ((Button)c("btnAdd")).PerformClick();
                    }
                    // Without SmtpMode a name is stored prefixed with Environment.UserDomainName
                    // and a backslash; with it, the name is kept as typed.
                    Assert.Contains(ok ? "dave" : Environment.UserDomainName + "\\dave", list.Items.Cast<string>());
                    // Count minus two is carol, the first of the two names just added.
                    list.SetSelected(list.Items.Count - 2, true);
                    ((Button)c("btnRemove")).PerformClick();
                    ((Button)c(ok ? "btnOK" : "btnCancel")).PerformClick();

                    string[] saved = m_rh.GetUserManagementObject().UserList.Select(u => u.Username).ToArray();
                    Assert.Equal(ok, saved.Contains("dave"));
                    Assert.DoesNotContain("carol", saved);
                    Assert.True(users.IsDisposed && form.btnOK.Enabled && form.tabcontrol.Enabled);
                }
            }
        }
    }

    public class DirectoryRuleTests
    {
        [Fact]
        public void SettingsChangedComparesTheAccountFieldsAndTheWcfPort()
        {
            // Unchanged loaded values with WCF port 0 must count as no change; setting port 8020,
            // or a new password after the port is reset to 0, must count as a change.
            LandetroDirectory dir = new LandetroDirectory(null, null);
            ADSettings load = new ADSettings { RemoteAD = new RemoteAD { Server = "s", Username = "u", Password = "p" } };
            // The loaded settings are set by reflection to the same object that SetADSettings then
            // receives.
            typeof(RemoteDirectory).GetField("adSettingsLoad", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dir, load);
            dir.SetADSettings(load);
            dir.ADSettings.RemoteAD.IsLANDETRODirectory = true;
            Assert.False(dir.SettingsChanged());
            dir.WcfPort = 8020;
            Assert.True(dir.SettingsChanged());
            dir.WcfPort = 0;
            dir.ADSettings.RemoteAD.Password = "q";
            Assert.True(dir.SettingsChanged());
        }

        [Fact]
        public void WcfPortIsLoadedFromDataAndSavedIntoEveryListedFile()
        {
            // A fresh temp folder becomes the current directory and the files are laid out
            // relative to it; the finally block restores the old directory and deletes the folder.
            string old = Environment.CurrentDirectory;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wcf-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.CurrentDirectory = folder;
            try
            {
                // The port is formatted into one Security endpoint per file. Data gets 8019 and
                // the four others get 1, so a loaded 8019 shows the port comes from Data.
                string xml = "<W><WCFServiceEndPoint ContractName=\"LANDETRO.Directory.API.ISecurity\" EndPoint=\"net.tcp://h:{0}/Security\" /></W>";
                foreach (string d in new[] { "Data", "Attendant/data", "Antispam/Data", "Backend/data", "EmailSecurity/Data" })
                {
                    Directory.CreateDirectory(d);
                    File.WriteAllText(d + "/WCFClientSettings.xml", string.Format(xml, d == "Data" ? "8019" : "1"));
                }
                LandetroDirectory dir = new LandetroDirectory(null, null);
                DirectoryTests.Call(dir, "LoadPort");
                Assert.Equal(8019, dir.WcfPort);
                dir.WcfPort = 8020;
                Assert.True((bool)DirectoryTests.Call(dir, "SavePort"));
                Assert.Contains("net.tcp://h:8020/Security", File.ReadAllText("Backend/data/WCFClientSettings.xml"));

                // With one file lacking the endpoint, SavePort must return false; with a
                // non-numeric port in Data, LoadPort must give 0.
                File.WriteAllText("Antispam/Data/WCFClientSettings.xml", "<W />");
                Assert.False((bool)DirectoryTests.Call(dir, "SavePort"));
                File.WriteAllText("Data/WCFClientSettings.xml", string.Format(xml, "x"));
                DirectoryTests.Call(dir, "LoadPort");
                Assert.Equal(0, dir.WcfPort);
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(folder, true);
            }
        }
    }
}
