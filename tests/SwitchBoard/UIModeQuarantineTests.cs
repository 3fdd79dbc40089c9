/*
 * Drives the window against the shared install from start to finish: it edits controls, takes the
 * reading steps of Apply, runs Operations.Master and checks the files, registry values and IIS
 * site list that result. Apply loads the window, makes the edit and builds an Operations over the
 * form's private objects. Master requires CheckValues to pass with no message box, then runs the
 * work on a background thread while the UI thread pumps messages. Boxes records and closes every
 * message box shown meanwhile, and Rejected expects CheckValues to fail with exactly one box.
 * Tests that alter shared files or registry values put them back, and the quarantine test moves
 * the store back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MECSwitchBoard;
using Microsoft.Win32;
using Xunit;
using Res = MECSwitchBoard.Properties.Resources;

namespace Tests.SwitchBoard
{
    public class UIModeQuarantineTests : IClassFixture<StandInInstall>
    {
        /// <summary>
        /// Subkey names are appended directly, which is why the path ends in a backslash.
        /// </summary>
        private const string KEY = @"SOFTWARE\LANDETRO\MailEssentials\";
        private readonly string m_product;

        public UIModeQuarantineTests(StandInInstall install)
        {
            m_product = install.ProductFolder;
        }

        // The edits made in the window, then read as Apply reads them.
        private static Operations Apply(SwitchBoardForm form, Action edit)
        {
            // Loading first gives the baseline that the edits are compared with.
            Settings settings = StandInInstall.Load(form);
            edit();
            // UIModeUpdated is called directly with null sender and arguments so the UI mode
            // settings follow the edit before Read runs.
            settings.UIModeUpdated(null, null);
            settings.Read();
            // MECAttendant is the only service name passed; the other arguments are the form's own
            // private objects, so Operations works on the same instances the window just filled.
            return new Operations((Options)StandInInstall.Field(form, "opt"), form.hlp, new List<string> { "MECAttendant" },
                (UIModeSettings)StandInInstall.Field(form, "uiSettings"), (IISVirtualDirectory.IISVirDir)StandInInstall.Field(form, "iisVirDir"), (RemoteDirectory)StandInInstall.Field(form, "remoteDir"), form);
        }

        // Runs the action with every message box it shows closed; returns the boxes' texts.
        private static List<string> Boxes(Action action)
        {
            List<string> texts = new List<string>();
            // A WinForms timer ticks on the UI thread, so it fires only while the action pumps
            // messages, as a modal box or DoEvents does.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // OpenForms is copied to a list first because closing a form changes the
                    // collection while it is being walked.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Any open form with a private msgbox_text field counts as a message box;
                        // its text is recorded before the form is closed.
                        FieldInfo msg = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (msg != null)
                        {
                            texts.Add((string)msg.GetValue(f));
                            f.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        private static List<string> Master(Operations op)
        {
            // CheckValues must pass and show no box before Master runs.
            Assert.Empty(Boxes(() => Assert.True(op.CheckValues())));
            return Boxes(() =>
            {
                // Master runs off the UI thread so the timer can keep closing boxes; IsBackground
                // keeps a hung worker from holding the process open at exit.
                Thread worker = new Thread(() => op.Master(true)) { IsBackground = true };
                worker.Start();
                while (!worker.Join(50))
                {
                    Application.DoEvents();
                }
            });
        }

        private static string Rejected(Operations op)
        {
            // Single fails unless exactly one box appeared.
            return Boxes(() => Assert.False(op.CheckValues())).Single();
        }

        private static string[] VirtualDirs(int site)
        {
            // Each Site element carries an Id attribute, and the Name attribute of each child is a
            // virtual directory on that site.
            XElement sites = XElement.Load(Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "iis.xml"));
            return sites.Elements("Site").Single(s => (int)s.Attribute("Id") == site).Elements().Select(d => (string)d.Attribute("Name")).ToArray();
        }

        private static object Reg(string key, string name)
        {
            // OpenSubKey returns null for a missing key, so a wrong path throws here.
            return Registry.LocalMachine.OpenSubKey(KEY + key).GetValue(name);
        }

        private string Text(string file)
        {
            return File.ReadAllText(Path.Combine(m_product, file));
        }

        [Fact]
        public void NewVirtualDirectoryAndSiteMoveTheDirectoriesAndReadBack()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                List<string> boxes = Master(Apply(form, () =>
                {
                    form.txtBxVirtualDir.Text = "MEConf";
                    // Index 1 in the site list is site 2, as the VirtualDirs(2) and WebSiteNum
                    // checks below show.
                    form.cmbWebsites.SelectedIndex = 1;
                }));

                // The move shows exactly one box, the public URL warning.
                Assert.Equal(new[] { Res.MSG_PublicUrl_Wrn }, boxes);
                // No directory with the old name or a name derived from it stays on site 1.
                Assert.Empty(VirtualDirs(1).Where(d => d.StartsWith("MailEssentials")));
                // The new directory comes with _Services and _smtpWebHook companions, and the RSS
                // directory moves under its old name; ordinal order sorts uppercase before
                // lowercase, so MEConf_Services comes before MEConf_smtpWebHook.
                Assert.Equal(new[] { "MEConf", "MEConf_Services", "MEConf_smtpWebHook", "MailEssentialsRSS" }, VirtualDirs(2).OrderBy(d => d, StringComparer.Ordinal));
                // Site 2 answers on port 8080, so both web addresses are rebuilt with that port;
                // WebSiteNum is stored as a number, while the Setup key holds the site id as a
                // string.
                Assert.Equal(new object[] { "MEConf", "http://localhost:8080/MEConf", 2, "http://localhost:8080/MailEssentialsRSS" },
                    new[] { "VirtualDir", "WebAddress", "WebSiteNum", "RssWebAddress" }.Select(v => Reg("EmailSecurity", v)));
                Assert.Equal(new object[] { "MEConf", "2", "http://localhost:8080/" },
                    new[] { "ConfigVirtualDir", "IISWebSiteId", "IISWebSiteUrl" }.Select(v => Reg("Setup", v)));
                // HostId 0 in the shortcut file goes with IIS mode; the local mode test expects 1.
                Assert.Contains("<HostId>0</HostId>", Text("MEC.ConfigurationShortcut.xml"));

                // Reloading checks that the new values read back into the controls.
                StandInInstall.Load(form);
                Assert.Equal("MEConf", form.txtBxVirtualDir.Text);
                Assert.StartsWith("Intranet", form.cmbWebsites.Text);
                Assert.Equal("http://localhost:8080/MEConf", form.txtBxIISAddress.Text);
            }
        }

        [Fact]
        public void LocalModeAndBackSwapWebConfigCassiniShortcutAndRule()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                string iisConfig = Text("WwwConf/web.config");
                // Switching to local mode shows only the local mode warning.
                Assert.Equal(new[] { Res.MSG_UIModeLocal_Warn }, Master(Apply(form, () => form.radioBtnCassini.Checked = true)));

                // The old virtual directory is removed from both sites.
                Assert.DoesNotContain(((UIModeSettings)StandInInstall.Field(form, "uiSettings")).VirtualDirLoad, VirtualDirs(1).Concat(VirtualDirs(2)));
                // CR characters are stripped so the match holds whichever line endings the file
                // uses; the Cassini host entry is now enabled.
                Assert.Contains("Enabled=\"true\">\n    <Path>bin\\MEC.Cassini.Host.dll", Text("Attendant/Data/ASettings.xml").Replace("\r", ""));
                // The IIS web.config is kept as web.config.iis, and no web.config.cassini file is
                // left behind.
                Assert.Equal(iisConfig, Text("WwwConf/web.config.iis"));
                Assert.False(File.Exists(Path.Combine(m_product, "WwwConf/web.config.cassini")));
                Assert.Contains("<HostId>1</HostId>", Text("MEC.ConfigurationShortcut.xml"));
                Assert.Contains("<Value Name=\"UIMODE\">1</Value>", Text("Data/rules.xml"));
                StandInInstall.Load(form);
                Assert.True(form.radioBtnCassini.Checked);

                // Switching back must undo each change: the directory is created again, the host
                // disabled, web.config restored to the same text, the .iis copy removed, and
                // HostId and UIMODE set back to 0.
                Master(Apply(form, () => form.radioBtnIIS.Checked = true));

                Assert.Contains(form.txtBxVirtualDir.Text, VirtualDirs(1).Concat(VirtualDirs(2)));
                Assert.Contains("Enabled=\"false\">\n    <Path>bin\\MEC.Cassini.Host.dll", Text("Attendant/Data/ASettings.xml").Replace("\r", ""));
                Assert.Equal(iisConfig, Text("WwwConf/web.config"));
                Assert.False(File.Exists(Path.Combine(m_product, "WwwConf/web.config.iis")));
                Assert.Contains("<HostId>0</HostId>", Text("MEC.ConfigurationShortcut.xml"));
                Assert.Contains("<Value Name=\"UIMODE\">0</Value>", Text("Data/rules.xml"));
            }
        }

        [Fact]
        public void BadVirtualDirectoryNamesAndAddressesAreRefusedAndNothingChanges()
        {
            string iis = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "iis.xml"));
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                // The space in the name is the character that is refused.
                Operations op = Apply(form, () => form.txtBxVirtualDir.Text = "ME Conf");
                Assert.Equal(Res.MSG_UIModeIIS_InvalidChars_Err, Rejected(op));

                // The later cases set values on this settings object directly and reuse the same
                // Operations, which holds this instance.
                UIModeSettings ui = (UIModeSettings)StandInInstall.Field(form, "uiSettings");
                // The name is compared with the RSS directory without regard to case.
                ui.VirtualDir = ui.RssVirtualDir.ToLower();
                Assert.Equal(Res.MSG_UIModeIIS_VDSame_Err, Rejected(op));
                // A name already taken on the site, here the old directory's _Services companion,
                // is refused, and the message names the directory and the address.
                ui.VirtualDir = ui.VirtualDirLoad + "_Services";
                Assert.Equal(string.Format(Res.MSG_UIModeIIS_VDExists_Err, ui.VirtualDir, ui.WebAddress), Rejected(op));
                ui.VirtualDir = ui.VirtualDirLoad;
                // An address without a scheme is refused.
                ui.WebAddress = "localhost/" + ui.VirtualDir;
                Assert.Equal(Res.MSG_UIModeIIS_AddrFormat_Err, Rejected(op));
                // The main address is made valid again so that the RSS address is the one that
                // fails.
                ui.WebAddress = ui.WebAddressLoad + "/";
                ui.RssWebAddress = "ftp://localhost/" + ui.RssVirtualDir;
                Assert.Equal(Res.MSG_UIModeIIS_RssAddrFormat_Err, Rejected(op));
            }
            // None of the refused edits changed the site list.
            Assert.Equal(iis, File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "iis.xml")));
        }

        [Fact]
        public void ConfiguredSiteMissingFromOneSiteSelectsThatSite()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "iis.xml");
            string iis = File.ReadAllText(file);
            object site = Reg("EmailSecurity", "WebSiteNum");
            XElement sites = XElement.Parse(iis);
            // Only the first site is kept, and the registry then points to site 7, which is not in
            // the list; the site box must fall back to index 0.
            sites.Elements("Site").Skip(1).Remove();
            sites.Save(file);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + KEY + "EmailSecurity", "WebSiteNum", 7);
            try
            {
                using (SwitchBoardForm form = new SwitchBoardForm())
                {
                    StandInInstall.Load(form);
                    Assert.Equal(0, form.cmbWebsites.SelectedIndex);
                }
            }
            finally
            {
                File.WriteAllText(file, iis);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + KEY + "EmailSecurity", "WebSiteNum", site);
            }
        }

        [Fact]
        public void UpgradeLocationShowsItsFreeSpaceOnTheUpgradeTab()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                Settings settings = StandInInstall.Load(form);
                // These values show which label the handler writes: only the upgrade label may
                // change.
                form.lblFreeDiskSpaceVal.Text = "kept";
                form.lblFreeDiskSpaceUpgrade.Text = "";
                form.txtBxQuarStoreLocationUpgrade.Text = m_product;
                // The handler is private, so it is invoked by reflection with null sender and
                // arguments.
                typeof(Settings).GetMethod("QuarStoreUpgradeUpdated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { null, null });

                // Free space is shown in gigabytes, with a space before the unit.
                Assert.EndsWith(" " + Res.RES_Gigabytes, form.lblFreeDiskSpaceUpgrade.Text);
                Assert.Equal("kept", form.lblFreeDiskSpaceVal.Text);
            }
        }

        [Fact]
        public void QuarantineMoveCopiesSavesPathsAndEmptiesOldStores()
        {
            // The target folder sits beside the product folder, not inside it.
            string store = Path.GetFullPath(Path.Combine(m_product, "..", "store"));
            Directory.CreateDirectory(store);
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                Master(Apply(form, () => form.txtBxQuarStoreLocation.Text = store));

                // The Antispam and EmailSecurity stores both move under the new root and keep
                // their subfolders.
                Assert.True(File.Exists(Path.Combine(store, "Antispam/Quarantine/Spam/spam1.eml")));
                Assert.True(File.Exists(Path.Combine(store, "EmailSecurity/QuarStoreFB/Malware/malware3.eml")));
                // Both product.config files now name the new EmailSecurity store; the closing
                // quote in the match rules out a longer path.
                Assert.Contains(store + "/EmailSecurity/QuarStoreFB\"", Text("Backend/Data/product.config"));
                Assert.Contains(store + "/EmailSecurity/QuarStoreFB\"", Text("Attendant/Data/product.config"));
                Assert.Equal(store + "/Antispam/Quarantine", form.hlp.GetAntiSpamConfigSrv().GetQuarantinePath());
                // The old store folders remain, but empty.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(m_product, "Antispam/Quarantine")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(m_product, "EmailSecurity/QuarStoreFB")));

                StandInInstall.Load(form);
                Assert.Equal(store, form.txtBxQuarStoreLocation.Text);
                // After the move the window reports the store at 1.5 megabytes.
                Assert.Equal("1.5 " + Res.RES_Megabytes, form.lblQuarStoreSize.Text);
                // The store is moved back into the product folder so later tests find the original
                // layout.
                Master(Apply(form, () => form.txtBxQuarStoreLocation.Text = m_product));
            }
        }

        [Fact]
        public void MissingRootOrTooSmallStoreFolderIsRefusedAndNothingChanges()
        {
            string backend = Text("Backend/Data/product.config");
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                // A folder that does not exist gives the path error.
                Operations op = Apply(form, () => form.txtBxQuarStoreLocation.Text = Path.Combine(m_product, "missing"));
                Assert.Equal(Res.MSG_QuarStoreLoc_Path_Err, Rejected(op));

                Options opt = (Options)StandInInstall.Field(form, "opt");
                // The root folder is refused with its own error.
                opt.QuarStorePath = "/";
                Assert.Equal(Res.MSG_QuarStoreLocFolder_Path_Err, Rejected(op));
                opt.QuarStorePath = Path.GetTempPath();
                // The temp folder exists, so the 1e12 size is what makes the free space check
                // fail.
                opt.QuarStoreSize = 1e12;
                Assert.Equal(Res.MSG_QuarStoreSize_Err, Rejected(op));
            }
            // No refused edit changed the backend's product.config.
            Assert.Equal(backend, Text("Backend/Data/product.config"));
        }

        [Fact]
        public void PublicUrlIsSetThroughTheConfigurationAndNeedsHttpOrHttps()
        {
            using (SwitchBoardForm form = new SwitchBoardForm())
            {
                // A URL without a scheme is refused, and so is one using ftp.
                Operations op = Apply(form, () => form.txtBxQuarPublicURL.Text = "quarantine.example.local/Quarantine");
                // The loaded URL is kept so the end of the test can write it back through the
                // configuration service.
                string before = ((Options)StandInInstall.Field(form, "opt")).QuarStorePublicUrlLoad;
                Assert.Equal(Res.MSG_QuarStorePublicUrl_Err, Rejected(op));
                ((Options)StandInInstall.Field(form, "opt")).QuarStorePublicUrl = "ftp://quarantine.example.local/Quarantine";
                Assert.Equal(Res.MSG_QuarStorePublicUrl_Err, Rejected(op));

                Master(Apply(form, () => form.txtBxQuarPublicURL.Text = "https://quarantine.example.local/Quarantine"));

                // The configuration service returns the new URL, which shows that Master wrote it
                // there.
                Assert.Equal("https://quarantine.example.local/Quarantine", form.hlp.GetAntiSpamConfigSrv().GetQuarantineURL());
                StandInInstall.Load(form);
                Assert.Equal("https://quarantine.example.local/Quarantine", form.txtBxQuarPublicURL.Text);
                // The loaded URL is written back so later tests see the original value.
                form.hlp.SetQuarantinePublicURL(before);
            }
        }
    }
}
