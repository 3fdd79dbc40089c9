/*
 * Runs the switchboard's Apply and Clear logs work from start to finish against the shared install
 * fixture. Each job test loads a SwitchBoardForm and changes a control. It then either lets
 * Settings.Read copy the controls into the form's private Options or sets the clear-logs flag.
 * Finally it builds Operations from the form's private fields and calls Master the way the worker
 * does. Results are checked in the registry, in config and XML files under the product folder, and
 * in a pid file whose change shows a service restart. A few tests put shared files or values back
 * when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MECSwitchBoard;
using Microsoft.Win32;
using Xunit;

namespace Tests.SwitchBoard
{
    /// <summary>
    /// Apply's jobs and Clear logs on a stand-in install: the controls are changed on a loaded form,
    /// read back as Apply reads them, and Operations.Master runs as the worker runs it.
    /// </summary>
    public class ApplyJobsTests : IClassFixture<StandInInstall>
    {
        /// <summary>
        /// Root of the product's registry tree; the debug test appends each component subkey and
        /// \Config to it.
        /// </summary>
        private const string KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials";
        /// <summary>
        /// Folders, relative to the product folder, that Clear logs must leave empty; the paths use
        /// forward slashes and are appended straight to P.
        /// </summary>
        private static readonly string[] LogFolders = { "Logs", "Antispam/Logs", "EmailSecurity/Logs", "WwwConf/Logs", "smtpwebhook/Logs", "ActionServices/Logs", "Attendant/Logs", "Backend/Logs" };
        /// <summary>
        /// Product folder from the fixture, joined to relative paths by plain concatenation, so it
        /// has to end with a separator.
        /// </summary>
        private readonly string P;

        public ApplyJobsTests(StandInInstall install)
        {
            P = install.ProductFolder;
        }

        /// <summary>
        /// Builds a form and lets the fixture load it, handing back the Settings that reads its
        /// controls; the caller owns the form and disposes it.
        /// </summary>
        private static SwitchBoardForm Loaded(out Settings settings)
        {
            SwitchBoardForm form = new SwitchBoardForm();
            settings = StandInInstall.Load(form);
            return form;
        }

        // Apply reads the controls (batch work); Clear logs sets its flag instead.
        private static void Master(bool batchWork, List<string> services, Action<SwitchBoardForm> change)
        {
            Settings settings;
            using (SwitchBoardForm form = Loaded(out settings))
            {
                // The form's own Options object is taken before the change runs, and this same
                // object is what Master receives.
                Options opt = (Options)StandInInstall.Field(form, "opt");
                change(form);
                // With batchWork the changed controls are read the way Apply reads them; without
                // it, no control is read and only the ClearDebugLogs flag is set on the form's
                // Options.
                if (batchWork)
                {
                    settings.Read();
                }
                else
                {
                    opt.ClearDebugLogs = true;
                }
                // Operations receives the loaded form's private helpers, UI settings, IIS virtual
                // directory and remote directory, so it works on the same objects the form would
                // pass.
                new Operations(opt, (Helpers)StandInInstall.Field(form, "hlp"), services, (UIModeSettings)StandInInstall.Field(form, "uiSettings"),
                    (IISVirtualDirectory.IISVirDir)StandInInstall.Field(form, "iisVirDir"), (RemoteDirectory)StandInInstall.Field(form, "remoteDir"), form).Master(batchWork);
            }
        }

        [Fact]
        public void DebugOffThenOnWritesEveryKeyAndBothListenersAndRestartsServices()
        {
            // Pid file of the transport service under MEC_STANDINS, compared before and after each
            // pass to see a restart; if the variable is unset, Path.Combine throws on the null.
            string pidFile = Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "run", "MSExchangeTransport.pid");
            // Debug is turned off first and then on. The expectations flip with it: value 0 and
            // two commented-out listeners, then value 1 and none.
            foreach (bool on in new[] { false, true })
            {
                string pid = File.ReadAllText(pidFile);

                Master(true, new List<string> { "MSExchangeTransport" }, form => form.chkEnableDebug.Checked = on);

                // The empty string checks the root Config key and the other seven are component
                // subkeys, eight keys in all.
                foreach (string key in new[] { "", @"\Antispam", @"\EmailSecurity", @"\ActionServices", @"\Attendant", @"\Backend", @"\WwwConf", @"\smtpWebHook" })
                {
                    // Registry.GetValue returns a DWORD as a boxed int, so it is compared with an
                    // int.
                    Assert.Equal(on ? 1 : 0, Registry.GetValue(KEY + key + @"\Config", "Debug", null));
                }
                string config = File.ReadAllText(P + "Backend/Bin/MailEssentials.Backend.Service.exe.config");
                // Counts listener entries commented out as "<!--<add": two while debug is off,
                // none once it is on.
                Assert.Equal(on ? 0 : 2, Regex.Matches(config, "<!--<add").Count);
                // The pid must differ from the one read before this pass's Master.
                Assert.NotEqual(pid, File.ReadAllText(pidFile));
            }
        }

        [Fact]
        public void KeepCopyOnWritesOneToProductConfig()
        {
            // The value starts at 0, so a 1 afterwards can only come from this Apply.
            File.WriteAllText(P + "Data/product.config", "<appSettings><add key=\"SourceArchives\" value=\"0\" /></appSettings>");

            Master(true, new List<string>(), form => form.chkKeepCopy.Checked = true);

            Assert.Contains("key=\"SourceArchives\" value=\"1\"", File.ReadAllText(P + "Data/product.config"));
        }

        [Fact]
        public void FailedMailNotifyOffDisablesOnlyThatPlugIn()
        {
            Master(true, new List<string>(), form => form.chkFMNotify.Checked = false);

            XmlDocument doc = new XmlDocument();
            doc.Load(P + "Attendant/Data/ASettings.xml");
            // Only the plug-in whose Path is the failed-mail notify DLL may be disabled; the
            // quarantine cleanup entry has to stay enabled.
            Assert.Equal("false", doc.SelectSingleNode("//PlugIn[Path='bin\\MEC.FailedMailsNotify.dll']/@Enabled").Value);
            Assert.Equal("true", doc.SelectSingleNode("//PlugIn[Path='bin\\MEC.QuarantineCleanup.dll']/@Enabled").Value);
            // Turns the plug-in back on directly so the shared ASettings.xml is left enabled for
            // later tests.
            new FailedMailsNotifyOption { ASettingsFilePath = P + "Attendant/Data/ASettings.xml" }.SetOption(true);
        }

        [Fact]
        public void ClearLogsEmptiesTheEightLogFoldersOnly()
        {
            // Clear logs with no control changed and no service listed.
            Master(false, new List<string>(), form => { });

            // Every log folder must be empty, while a data file outside them must survive.
            Assert.All(LogFolders, d => Assert.Empty(Directory.GetFiles(P + d)));
            Assert.True(File.Exists(P + "Attendant/Data/ASettings.xml"));
        }

        [Fact]
        public void ApplyStartsNothingWhenNothingChangedOrTheRestartIsRefused()
        {
            Settings settings;
            using (SwitchBoardForm form = Loaded(out settings))
            {
                // Apply is invoked by reflection on a form built outside the normal startup, so
                // the Settings from Loaded is placed in its private settings field first.
                typeof(SwitchBoardForm).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, settings);
                MethodInfo apply = typeof(SwitchBoardForm).GetMethod("Apply", BindingFlags.NonPublic | BindingFlags.Instance);
                List<string> dialogs = new List<string>();
                // A WinForms timer on this thread keeps ticking while a modal dialog inside Apply
                // runs its own message loop. Every 200 ms it records the title of each open form
                // other than the main one and clicks that form's No button.
                using (System.Windows.Forms.Timer answerNo = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    answerNo.Tick += (s, e) =>
                    {
                        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        {
                            dialogs.Add(dialog.Text);
                            dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "No").PerformClick();
                        }
                    };
                    answerNo.Start();
                    // Nothing has changed yet, so Apply must show no dialog at all.
                    apply.Invoke(form, new object[] { form.btnApply, EventArgs.Empty });
                    Assert.Empty(dialogs);

                    object debug = Registry.GetValue(KEY + @"\Config", "Debug", null);
                    // Flipping debug gives Apply a change, so it asks exactly once. Answering No
                    // must leave the registry Debug value as it was read just before.
                    form.chkEnableDebug.Checked = !form.chkEnableDebug.Checked;
                    apply.Invoke(form, new object[] { form.btnApply, EventArgs.Empty });
                    Assert.Single(dialogs);
                    Assert.Equal(debug, Registry.GetValue(KEY + @"\Config", "Debug", null));
                }
                // After both Apply calls the form's op field must still hold no Operations.
                Assert.Null(StandInInstall.Field(form, "op"));
            }
        }

        [Fact]
        public void TracingSettingsChangeBothListenersOfAFileEachWay()
        {
            string file = P + "two-listeners.config";
            // Two listeners, a and b, so the test can show that each call changes both of them and
            // not just the first.
            File.WriteAllText(file, "<configuration><system.diagnostics><trace><listeners><add name=\"a\" /><add name=\"b\" /></listeners></trace></system.diagnostics></configuration>");
            Helpers hlp = new Helpers();

            // false comments out both listeners; true brings both back and leaves no comment
            // marker in the file.
            Assert.True(hlp.SetManagedTracingSettings(file, false));
            Assert.Equal(2, Regex.Matches(File.ReadAllText(file), "<!--<add name=\"[ab]\" />-->").Count);
            Assert.True(hlp.SetManagedTracingSettings(file, true));
            Assert.Equal(2, Regex.Matches(File.ReadAllText(file), "<add name=\"[ab]\" />").Count);
            Assert.DoesNotContain("<!--", File.ReadAllText(file));
        }

        [Fact]
        public void FailedMailsNotifyOptionWithoutThatPlugInChangesNothing()
        {
            string file = P + "no-plugin.xml";
            // The only plug-in is another DLL, so SetOption finds nothing to change: it must
            // return false and leave the file text, declaration and newline included, exactly as
            // written.
            string xml = "<?xml version=\"1.0\"?>\n<ASettings><PlugIn Enabled=\"true\"><Path>bin\\MEC.Other.dll</Path><Type>T</Type></PlugIn></ASettings>";
            File.WriteAllText(file, xml);

            Assert.False(new FailedMailsNotifyOption { ASettingsFilePath = file }.SetOption(false));
            Assert.Equal(xml, File.ReadAllText(file));
        }

        [Fact]
        public void DeleteDebugLogsWithAnEmptyLogFolderDeletesTheOtherLogs()
        {
            // The backend log folder is given a file while the WwwConf LogDir value is empty.
            // DeleteDebugLogs must still return true and remove the backend file.
            Directory.CreateDirectory(P + "Backend/Logs");
            File.WriteAllText(P + "Backend/Logs/old.log", "x");
            Registry.SetValue(KEY + @"\WwwConf\Config", "LogDir", "");
            try
            {
                Assert.True(new Helpers().DeleteDebugLogs());
                Assert.False(File.Exists(P + "Backend/Logs/old.log"));
            }
            finally
            {
                // Puts LogDir back to the install's WwwConf Logs folder, trailing slash included,
                // even if an assertion failed.
                Registry.SetValue(KEY + @"\WwwConf\Config", "LogDir", P + "WwwConf/Logs/");
            }
        }
    }
}
