/*
 * Loads the product's current configuration from the helpers, the registry, config files, remoting
 * and directory sources into an Options object and onto the switchboard form's controls, then
 * reads edited values back from those controls. Load runs the individual load steps in a fixed
 * order, hands the resulting objects to the form through Persist, and starts a thread that checks
 * transport agents once the form reports the remoting-port result through
 * ToggleFunctionsForRemoting. Every control write goes through InvokeForUI, which marshals a typed
 * delegate onto the form's UI thread, so the steps may run off that thread. Change handlers
 * attached by RegisterEvents enable Apply and keep derived values, such as the IIS address and the
 * free-space label, in step with user edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Windows.Forms;
using MECSwitchBoard.Properties;
using System.Text;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Drawing;
using System.Threading;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MECSwitchBoard;
using MEC.ConfigurationServices.Base;

namespace MECSwitchBoard
{
    /// <summary>
    /// Writes to the owning form's controls directly by field name, so it only works with a
    /// SwitchBoardForm that exposes those controls.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Copied into the helpers object at the start of Load, so it must be set before Load is
        /// called; a later change has no effect until the next Load.
        /// </summary>
        public int AttendantServicePort { get; set; }
        /// <summary>
        /// Passed with every trace line so these messages can be filtered as one category.
        /// </summary>
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// Created anew by each Load; most steps query it for paths and the detected platform, and
        /// Persist hands it to the form.
        /// </summary>
        private Helpers hlp;
        /// <summary>
        /// Values with the Load suffix hold what was loaded, and the unsuffixed ones are filled by
        /// Read; replaced by every Load and LoadRemotingPorts call.
        /// </summary>
        private Options opt;
        /// <summary>
        /// Created by LoadUIMode and then updated in place by PopulateWebsites and Read.
        /// </summary>
        private UIModeSettings uiSettings;
        private IISVirtualDirectory.IISVirDir iisVirDir;
        private SwitchBoardForm caller;
        /// <summary>
        /// Either a RemoteDirectory or a LandetroDirectory, chosen by LoadRemoteAD; Read and
        /// ToggleFunctionsForRemoting dereference it, so LoadRemoteAD must have run first.
        /// </summary>
        private RemoteDirectory remoteDir;
        /// <summary>
        /// True after loading IIS mode and false after local mode; ToggleFunctionsForRemoting uses
        /// it to restore the IIS group instead of enabling that group unconditionally.
        /// </summary>
        public bool GroupBxIISConfigState { get; set; }

        // delegate used for updating the controls that were created in seperate treads in the
        // form.
        private delegate void UIDelegateTextBox(TextBox txtBox, string text);
        private delegate void UIDelegateLabel(Label label, string text);
        private delegate void UIDelegateChkBox(CheckBox entry, bool flag);
        /// <summary>
        /// Takes only an index because its target always sets the website combo box's selection.
        /// </summary>
        private delegate void UIDelegateCombo(int index);
        private delegate void UIDelegateComboBox(ComboBox comboBox, List<string> items);
        /// <summary>
        /// Carries the list stored in the combo box's Tag, which holds the site numbers in the same
        /// order as the visible items.
        /// </summary>
        private delegate void UIDelegateComboBoxTag(ComboBox comboBox, System.Collections.ArrayList items);
        private delegate void UIDelegateRadioBtn(RadioButton radiobtn, bool state);
        private delegate void UIDelegatePicBox(PictureBox picBox, Image image);
        private delegate void UIDelegateHideControl(Control control, bool visible);
        private delegate void UIDelegateEnableControl(Control control, bool flag);
        private delegate void UIDelegateControlColor(Control control, Color color);
        private delegate void UIDelegateTabCtrl(TabControl tabCtrl, bool state);
        // delegates for updating the UI
        private UIDelegateTextBox uiDelegateTxtBox = null;
        private UIDelegateLabel uiDelegateLabel = null;
        private UIDelegateChkBox uiDelegateChkBox = null;
        private UIDelegateRadioBtn uiDelegateRadioBtn = null;
        private UIDelegatePicBox uiDelegatePicBox = null;
        private UIDelegateHideControl uiDelegateHideControl = null;
        private UIDelegateEnableControl uiDelegateEnableControl = null;
        private UIDelegateControlColor uiDelegateControlColor = null;

        /// <summary>
        /// A new thread is created each time Persist runs; nothing waits for it to finish.
        /// </summary>
        private Thread deferredWorkThread = null;
        /// <summary>
        /// Created unsignalled and set by ToggleFunctionsForRemoting; AgentCheck blocks on it.
        /// Being a manual-reset event, it stays set once set, so later AgentCheck runs pass
        /// straight through and use the last stored rpCheckSuccess.
        /// </summary>
        private ManualResetEvent rpCheckCompleted;
        /// <summary>
        /// Written just before rpCheckCompleted is set, so AgentCheck reads the value of the check
        /// that released it.
        /// </summary>
        private bool rpCheckSuccess = false;

        /// <summary>
        /// Starts at Error so the first Load detects the platform; any other value is reused by
        /// later Loads instead of detecting again.
        /// </summary>
        private MSExchangeInstalled exchangeInstalled = MSExchangeInstalled.Error;

        public Settings(SwitchBoardForm caller)
        {
            // Each delegate is created once here and reused by every step. UIupdateTextBox has a
            // TextBox overload and a Label overload, and the TextBox-typed delegate makes the
            // compiler bind the TextBox one.
            this.caller = caller;

            //Delegate updates
            this.uiDelegateTxtBox = new UIDelegateTextBox(UIupdateTextBox);
            this.uiDelegateLabel = new UIDelegateLabel(UIupdateLabel);
            this.uiDelegateChkBox = new UIDelegateChkBox(UIupdateCheckBoxes);
            this.uiDelegateRadioBtn = new UIDelegateRadioBtn(UIupdateRadioBtn);
            this.uiDelegatePicBox = new UIDelegatePicBox(UIupdatePicBox);
            this.uiDelegateHideControl = new UIDelegateHideControl(UIhideControl);
            this.uiDelegateEnableControl = new UIDelegateEnableControl(UIenableControl);
            this.uiDelegateControlColor = new UIDelegateControlColor(UIupdateControlColor);

            // Stays unsignalled until the form reports the remoting-port check through
            // ToggleFunctionsForRemoting.
            rpCheckCompleted = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns true only when every step that can abort has succeeded and Persist succeeded.
        /// The steps for tracing folders, email copy, debug, sinks, failed-mail notify, public URL,
        /// remoting and MTEF each return a result that is ignored here, so their failures are only
        /// traced. A failure in UI mode, quarantine store or remote AD stops Load with false before
        /// Persist runs, so the form's properties are not updated. Any other exception also yields
        /// false.
        /// </summary>
        internal bool Load()
        {
            try
            {
                hlp = new Helpers();

                // Helpers is new on every call, so the port has to be copied again each time.
                hlp.AttendantServicePort = AttendantServicePort;
                System.Diagnostics.Trace.WriteLine(String.Format("Attendant Service remoting port: {0}", hlp.AttendantServicePort), CATEGORY);

                // Once a Load has detected a platform, later Loads copy that cached value into the
                // new Helpers instead of detecting again.
                if (exchangeInstalled == MSExchangeInstalled.Error)
                {
                    exchangeInstalled = hlp.SetExchangeInstalled();
                }
                else
                {
                    hlp.ExchangeInstalled = exchangeInstalled;
                }

                opt = new Options();
                iisVirDir = new IISVirtualDirectory.IISVirDir(false);

                // Runs on the new Options before any step writes its loaded values into it.
                opt.ResetLoadValues();
                opt.ResetProcessingValues();
                opt.ResetValues();


                // After the branch above, hlp.ExchangeInstalled holds either the fresh detection
                // or the cached value; Error in either case means no platform was identified, and
                // no load step runs.
                if (hlp.ExchangeInstalled == MSExchangeInstalled.Error)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Failure to get MS Exchange or IIS Platform. Returning false to Load Settings", CATEGORY);
                    return false;
                }

                // The order below matters. LoadQuarStore sets opt.QuarStoreMatch, which
                // LoadQuarPubURL reads to choose its text box. LoadUIMode needs iisVirDir, created
                // above, for PopulateWebsites.
                LoadTracingFolders();

                LoadKeepEmailCopy();

                LoadDebug();

                if (!LoadUIMode())
                {
                    return false;
                }

                LoadSinksAgents();

                LoadFailedMailsNotify();

                // A failure here also skips the public URL, remoting, MTEF and remote AD steps.
                if (!LoadQuarStore())
                {
                    return false;
                }

                LoadQuarPubURL();

                LoadRemoting();

                LoadMTEF();

                if (!LoadRemoteAD())
                {
                    return false;
                }

                // The background agent check starts only after the form holds all the loaded
                // objects.
                return Persist();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Failure during Load Settings: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Passes the loaded objects to the form's properties and then starts the deferred agent
        /// check. The check runs on its own thread, and its outcome has no part in the returned
        /// value.
        /// </summary>
        private bool Persist()
        {
            try
            {
                caller.HelpersProp = hlp;
                caller.IISvirDirProp = iisVirDir;
                caller.RemoteDirProp = remoteDir;
                caller.OptionsProp = opt;
                caller.UISettingsProp = uiSettings;

                // this is to check if Agents were properly enabled
                DeferredLoad();

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Persisting objects failed: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Debug logging loads as on only when the registry value is exactly "1"; any other text,
        /// such as "0" or "true", leaves the value set by the reset. The check box is written in
        /// both cases.
        /// </summary>
        private bool LoadDebug()
        {
            try
            {
                string sDebug = hlp.GetRegistryEntry(hlp.ProductRegKey, "Config", "Debug");
                if (sDebug.Equals("1"))
                    opt.EnableDebugLoggingLoad = true;

                InvokeForUI(uiDelegateChkBox, caller.chkEnableDebug, this.opt.EnableDebugLoggingLoad);
                return true;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Getting Load Debug/Tracing Settings: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Exchange 2013 and later keep this flag in the product configuration file, and earlier
        /// platforms keep it under the registry Config key. Both branches compare against exactly
        /// "1", as LoadDebug does. The &gt;= test relies on the enum values being ordered by
        /// platform.
        /// </summary>
        private bool LoadKeepEmailCopy()
        {
            try
            {
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2013)
                {
                    string sKeepEmailCopy = hlp.GetProductConfigFileValue("SourceArchives");
                    if (sKeepEmailCopy.Equals("1"))
                        opt.KeepEmailCopyLoad = true;
                    InvokeForUI(uiDelegateChkBox, caller.chkKeepCopy, opt.KeepEmailCopyLoad);
                }
                else
                {
                    string sKeepEmailCopy = hlp.GetRegistryEntry(hlp.ProductRegKey, "Config", "SourceArchives");
                    if (sKeepEmailCopy.Equals("1"))
                        opt.KeepEmailCopyLoad = true;
                    InvokeForUI(uiDelegateChkBox, caller.chkKeepCopy, opt.KeepEmailCopyLoad);
                }

                return true;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Getting Load Keep Email Copy Settings: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Reads the option from ASettings.xml under the attendant's Data folder; only a true
        /// result from GetOption sets the loaded flag.
        /// </summary>
        private bool LoadFailedMailsNotify()
        {
            try
            {
                FailedMailsNotifyOption ntfMailOption = new FailedMailsNotifyOption();
                // Path.Combine inserts a separator where needed, e.g. "C:\App\Attendant" becomes
                // "C:\App\Attendant\Data\ASettings.xml".
                ntfMailOption.ASettingsFilePath = Path.Combine(hlp.ProductFolderAttendant, @"Data\ASettings.xml");
                if (ntfMailOption.GetOption())
                    opt.FailedMailsNotifyLoad = true;

                InvokeForUI(uiDelegateChkBox, caller.chkFMNotify, opt.FailedMailsNotifyLoad);
                return true;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Getting Load Failed Mails Notify Settings: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Shows eight tracing folders, one per line in the order appended, with no newline after
        /// the last one. The backup copies folders go into a second text box.
        /// </summary>
        private bool LoadTracingFolders()
        {
            try
            {
                StringBuilder location = new StringBuilder();
                location.Append(hlp.DebugFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugMEFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugMSECFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugWwwConfFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugsmtpWebHookFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugActionsFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugAttendantFolder);
                location.Append(System.Environment.NewLine);
                location.Append(hlp.DebugBackendFolder);

                InvokeForUI(uiDelegateTxtBox, caller.txtBxTracing, location.ToString());
                InvokeForUI(uiDelegateTxtBox, caller.txtBxBackupCopies, this.hlp.BackupCopiesFolders);
                return true;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Getting Tracing Folders: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// IIS mode wins when both flags are set, because it is tested first. In IIS mode a failure
        /// to list websites aborts Load; in local mode that failure is only traced, since the IIS
        /// group is disabled anyway. Any other outcome sets the mode to NONE and returns false. The
        /// virtual directory, RSS directory and address boxes are filled only on success.
        /// </summary>
        private bool LoadUIMode()
        {
            try
            {
                uiSettings = new UIModeSettings();
                if (uiSettings.ResolveSettings(hlp))
                {
                    if (uiSettings.IISUIModeLoad)
                    {
                        opt.UIModeLoad = MECuiModes.IISMODE;
                        if (!PopulateWebsites())
                        {
                            System.Diagnostics.Trace.WriteLine("Error: Failure to populate Websites. Returning false to Load Settings", CATEGORY);
                            return false;
                        }
                        InvokeForUI(uiDelegateRadioBtn, caller.radioBtnIIS, true);
                        // Remembered so that ToggleFunctionsForRemoting can re-enable the IIS
                        // group after a port check.
                        this.GroupBxIISConfigState = true;
                    }
                    else if (uiSettings.LocalUIModeLoad)
                    {
                        opt.UIModeLoad = MECuiModes.LOCALMode;
                        // PopulateWebsites is not required to populate the websites in case of KAV Altiris machines
                        if (!PopulateWebsites())
                        {
                            System.Diagnostics.Trace.WriteLine("Error: Failure to populate Websites. Returning false to Load Settings", CATEGORY);
                        }
                        InvokeForUI(uiDelegateRadioBtn, caller.radioBtnCassini, true);
                        // for Cassini applications disable the IIS configuration group
                        InvokeForUI(uiDelegateEnableControl, caller.groupBxIISConfig, false);
                        GroupBxIISConfigState = false;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Failure to get UI mode. Returning false to Load Settings.", CATEGORY);
                        opt.UIModeLoad = MECuiModes.NONE;
                        return false;
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: Failure to get UI mode. Returning false to Load Settings.", CATEGORY);
                    opt.UIModeLoad = MECuiModes.NONE;
                    return false;
                }

                InvokeForUI(uiDelegateTxtBox, caller.txtBxVirtualDir, this.uiSettings.VirtualDirLoad);
                InvokeForUI(uiDelegateTxtBox, caller.txtBxRssVirtualDir, this.uiSettings.RssVirtualDirLoad);
                InvokeForUI(uiDelegateTxtBox, caller.txtBxIISAddress, this.uiSettings.WebAddressLoad);

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Getting UI Mode details: " + e, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// For Exchange 2013 and later, the processing picture is cleared and its group disabled
        /// here; AgentCheck sets both later from PSCall.CheckAgents and the port-check result. For
        /// earlier platforms the status is known at once: green with only Disable enabled when both
        /// sink files show an SMTP binding, otherwise red with only Enable enabled.
        /// </summary>
        private bool LoadSinksAgents()
        {
            try
            {
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2013)
                {
                    // the AS and ESEC are included in the transport pipeline for exchange 2007/2010
                    // but for exchange 2013 if these changes are included in the pipeline Exchange Transport 
                    // will repeatedly crash. A standalone solution has subsequently been developed in C#.
                    InvokeForUI(uiDelegatePicBox, caller.picBoxProductProc, null);
                    InvokeForUI(uiDelegateEnableControl, caller.groupBxEmailProc, false);
                }
                else
                {
                    string pathSinksAdminAS = Path.Combine(hlp.ProductFolderAS, "sinkadmin.exe.jdb");
                    string pathSinksAdminESEC = Path.Combine(hlp.ProductFolderESEC, "sinkadmin.ini");

                    // Both bindings must be found for the green state; a single missing binding
                    // gives red.
                    if (hlp.CheckSMTPBinding(pathSinksAdminAS) && hlp.CheckSMTPBinding(pathSinksAdminESEC))
                    {
                        InvokeForUI(uiDelegatePicBox, caller.picBoxProductProc, Resources.Green);
                        InvokeForUI(uiDelegateEnableControl, caller.btnEnableProductProc, false);
                        InvokeForUI(uiDelegateEnableControl, caller.btnDisableProductProc, true);
                    }
                    else
                    {
                        InvokeForUI(uiDelegatePicBox, caller.picBoxProductProc, Resources.Red);
                        InvokeForUI(uiDelegateEnableControl, caller.btnEnableProductProc, true);
                        InvokeForUI(uiDelegateEnableControl, caller.btnDisableProductProc, false);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Getting Quarantine Public URL: " + e, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Puts the URL in the normal quarantine tab's box when the stores match and in the upgrade
        /// tab's box otherwise, so LoadQuarStore must have run first.
        /// </summary>
        private bool LoadQuarPubURL()
        {
            try
            {
                opt.QuarStorePublicUrlLoad = hlp.GetQuarantinePublicURL();
                if (opt.QuarStoreMatch)
                {
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxQuarPublicURL, this.opt.QuarStorePublicUrlLoad);
                }
                else
                {
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxQuarPublicURLUpgrade, this.opt.QuarStorePublicUrlLoad);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Getting Quarantine Public URL: " + e, CATEGORY);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the helpers for the MSEC, ME and combined store paths and whether they match; a
        /// false return from that call fails this step and Load. Matching stores select the normal
        /// quarantine tab, with no upgrade and no moves. Otherwise the upgrade tab is shown and its
        /// sizes are filled by LoadQuarDisplayChange.
        /// </summary>
        private bool LoadQuarStore()
        {
            try
            {
                string msecQuarStorePath;
                string meQuarStorePath;
                string quarStorePath = string.Empty;
                bool quarStoreMatch = false;

                if (!hlp.GetQuarantineStorePath(out msecQuarStorePath, out meQuarStorePath, out quarStorePath, out quarStoreMatch))
                {
                    return false;
                }

                opt.MSECQuarStorePathLoad = msecQuarStorePath;
                opt.MEQuarStorePathLoad = meQuarStorePath;
                opt.QuarStorePathLoad = quarStorePath;
                opt.QuarStoreMatch = quarStoreMatch;
                if (quarStoreMatch)
                {
                    opt.IsUpgradeFromMSEC_ME = false;
                    opt.MoveMSECQuarStore = false;
                    opt.MoveMEQuarStore = false;
                    // Other is removed and added back so that it stays the last tab, since added
                    // pages go to the end, e.g. [..., QuarantineUpgrade, Other] becomes [...,
                    // Quarantine, Other]. These tab changes are made directly, not through
                    // InvokeForUI.
                    if (caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                    {
                        caller.tabcontrol.Controls.Remove(caller.tabPageQuarantineUpgrade);
                        caller.tabcontrol.Controls.Remove(caller.tabPageOther);
                        if (!caller.tabcontrol.Contains(caller.tabPageQuarantine))
                        {
                            caller.tabcontrol.Controls.Add(caller.tabPageQuarantine);
                        }
                        caller.tabcontrol.Controls.Add(caller.tabPageOther);
                    }
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxQuarStoreLocation, this.opt.QuarStorePathLoad);
                    // Size and free space are shown only for an existing folder; a missing path
                    // leaves those labels unchanged.
                    if (Directory.Exists(this.opt.QuarStorePathLoad))
                    {
                        // Wrap it up and add the formatted strings to the appropriate labels in the form.
                        QuarStoreSize();

                        // FileInfo is used only to get a full path, e.g. "D:\Quarantine" gives the
                        // root "D:\", whose free space is then queried.
                        FileInfo quarFileInfo = new FileInfo(this.opt.QuarStorePathLoad);
                        string qRoot = Path.GetPathRoot(quarFileInfo.FullName);

                        opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(qRoot);

                        string qFreeSpaceString = string.Format("{0} {1}", this.opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                        InvokeForUI(uiDelegateLabel, caller.lblFreeDiskSpaceVal, qFreeSpaceString);

                        QuarStoreText();
                    }
                }
                else
                {
                    // This mirrors the branch above: the upgrade tab replaces the normal
                    // quarantine tab, and Other is moved back to the end.
                    if (caller.tabcontrol.Contains(caller.tabPageQuarantine))
                    {
                        caller.tabcontrol.Controls.Remove(caller.tabPageQuarantine);
                        caller.tabcontrol.Controls.Remove(caller.tabPageOther);
                        if (!caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                        {
                            caller.tabcontrol.Controls.Add(caller.tabPageQuarantineUpgrade);
                        }
                        caller.tabcontrol.Controls.Add(caller.tabPageOther);
                    }
                    System.Diagnostics.Trace.WriteLine("Product folder is " + hlp.ProductFolder, CATEGORY);
                    LoadQuarDisplayChange();
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Getting Quar Store details: " + e, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Runs only when Active Directory is available. The label is written only for a non-empty
        /// username, so an empty result leaves the label's text as it was. The password comes back
        /// from the same call but is not used here.
        /// </summary>
        private bool LoadMTEF()
        {
            try
            {
                if (hlp.IsActiveDirectoryAvailable)
                {
                    string username, password;
                    SelraNix.ML.MECS.IConfiguration configSrv = hlp.GetAntiSpamConfigSrv();
                    configSrv.GetMoveToExchangeUsernamePassword(out username, out password);
                    configSrv = null;
                    if (!string.IsNullOrEmpty(username))
                    {
                        InvokeForUI(uiDelegateLabel, caller.lbMtEUsername, username);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Getting Move to Exchange username: " + e, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Lets other code push a new username to the label through the UI thread; failures are
        /// traced, not thrown.
        /// </summary>
        internal void UpdateMTEF(string user)
        {
            try
            {
                InvokeForUI(uiDelegateLabel, caller.lbMtEUsername, user);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Update to UI Move to Exchange username: " + e, CATEGORY);
            }
        }

        /// <summary>
        /// The port list is expected to hold at least three entries in a fixed order: backend,
        /// attendant, AV updater. Every entry's port is added to RemotingPortsLoad, but only the
        /// first three are shown. With fewer than three entries the indexing throws after the load
        /// list has been filled, and the step returns false.
        /// </summary>
        private bool LoadRemoting()
        {
            try
            {
                RemotingPorts ports = new RemotingPorts();
                ports = ports.Load();

                opt.RemotingPortsLoad.Clear();
                for (int i = 0; i < ports.PortList.Count; i++)
                    opt.RemotingPortsLoad.Add(ports.PortList[i].Port);

                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortBackend, ports.PortList[0].Port.ToString());
                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortAttend, ports.PortList[1].Port.ToString());
                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortAVUpdater, ports.PortList[2].Port.ToString());

                // Each label is built from a format resource with the port's name as its argument.
                InvokeForUI(uiDelegateLabel, caller.lblPortBackend, string.Format(Resources.RES_CheckingPorts, ports.PortList[0].Name));
                InvokeForUI(uiDelegateLabel, caller.lblPortAttendant, string.Format(Resources.RES_CheckingPorts, ports.PortList[1].Name));
                InvokeForUI(uiDelegateLabel, caller.lblPortAVUpdater, string.Format(Resources.RES_CheckingPorts, ports.PortList[2].Name));

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Failure whilst Loading Remoting Ports. Returning false to Load Settingss: {0}",e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// The remoting helper's settings decide the directory kind: a non-local LANDETRO directory
        /// uses LandetroDirectory and its extra WCF port box, and anything else, local AD included,
        /// uses RemoteDirectory. The enabled state of the group comes from the settings loaded by
        /// the chosen object, not from the helper's result.
        /// </summary>
        private bool LoadRemoteAD()
        {
            try
            {
                ADSettings oADSettings;
                try
                {
                    // Only a FileNotFoundException from this call is turned into local AD; any
                    // other exception reaches the outer catch and makes Load fail.
                    oADSettings = ((MEC.Configuration.Base.IRemotingHelper)new MEC.RemotingActivator().GetObject(typeof(MEC.Configuration.Base.IRemotingHelper))).GetADSettings();
                }
                catch (FileNotFoundException)
                {
                    // No ADSettings.xml: RemoteDirectory.Load sets local AD settings
                    oADSettings = new ADSettings();
                    oADSettings.IsLocalAD = true;
                }

                if (!oADSettings.IsLocalAD && oADSettings.RemoteAD.IsLANDETRODirectory)
                {
                    remoteDir = new LandetroDirectory(this, hlp);
                    remoteDir.Load();

                    InvokeForUI(uiDelegateTxtBox, caller.txtBxLandetroDirHost, remoteDir.ADSettingsLoad.RemoteAD.Server);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxLandetroDirPort, remoteDir.ADSettingsLoad.RemoteAD.Port.ToString());
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxLandetroDirUser, remoteDir.ADSettingsLoad.RemoteAD.Username);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxLandetroDirPassword, remoteDir.ADSettingsLoad.RemoteAD.Password);
                    InvokeForUI(uiDelegateChkBox, caller.chkLandetroDirSSL, remoteDir.ADSettingsLoad.RemoteAD.IsSSL);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxLandetroDirWCFPort, ((LandetroDirectory)remoteDir).WcfPort.ToString());
                }
                else
                {
                    remoteDir = new RemoteDirectory(this, hlp);
                    remoteDir.Load();

                    InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirHost, remoteDir.ADSettingsLoad.RemoteAD.Server);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirPort, remoteDir.ADSettingsLoad.RemoteAD.Port.ToString());
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirUser, remoteDir.ADSettingsLoad.RemoteAD.Username);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirPassword, remoteDir.ADSettingsLoad.RemoteAD.Password);
                    InvokeForUI(uiDelegateChkBox, caller.chkRDirSSL, remoteDir.ADSettingsLoad.RemoteAD.IsSSL);
                }

                // Local AD disables the whole remote directory group; otherwise the group and its
                // test button are both enabled.
                if (remoteDir.ADSettingsLoad.IsLocalAD)
                {
                    InvokeForUI(uiDelegateEnableControl, caller.groupBxRDir, false);
                }
                else
                {
                    InvokeForUI(uiDelegateEnableControl, caller.btnRDirTest, true);
                    InvokeForUI(uiDelegateEnableControl, caller.groupBxRDir, true);
                }

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: Failure whilst Loading Remote AD settings: {0}",e), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Fills the upgrade tab with the MSEC and ME store sizes, each in megabytes, and their
        /// locations. Only when the upgrade location box is empty does it put the product folder
        /// there and fill in the combined size and free space. Failures are traced and not
        /// rethrown.
        /// </summary>
        private void LoadQuarDisplayChange()
        {
            Double qSizeMSEC = 0;
            Double qSizeME = 0;
            try
            {
                qSizeMSEC = GetQuarSize(this.opt.MSECQuarStorePathLoad);
                System.Diagnostics.Trace.WriteLine("MSEC Quarantine Store size is: " + qSizeMSEC, CATEGORY);
                qSizeME = GetQuarSize(this.opt.MEQuarStorePathLoad);
                System.Diagnostics.Trace.WriteLine("ME Quarantine Store size is " + qSizeME, CATEGORY);

                // These calls set Visible to true.
                InvokeForUI(uiDelegateHideControl, caller.lblProductAS, true);
                InvokeForUI(uiDelegateHideControl, caller.lblProductASLocation, true);
                InvokeForUI(uiDelegateHideControl, caller.lblMEQuarStoreSizeTitle, true);
                InvokeForUI(uiDelegateHideControl, caller.lblMEQuarStoreSizeUpgrade, true);

                InvokeForUI(uiDelegateLabel, caller.lblProductESECLocation, this.opt.MSECQuarStorePathLoad);
                InvokeForUI(uiDelegateLabel, caller.lblProductASLocation, this.opt.MEQuarStorePathLoad);
                String quarSizeStr = string.Format("{0} {1}", qSizeMSEC, Resources.RES_Megabytes);
                InvokeForUI(uiDelegateLabel, caller.lblQuarStoreSizeUpgrade, quarSizeStr);
                quarSizeStr = string.Format("{0} {1}", qSizeME, Resources.RES_Megabytes);
                InvokeForUI(uiDelegateLabel, caller.lblMEQuarStoreSizeUpgrade, quarSizeStr);

                // An empty box means the default has not been placed yet. Setting the text fires
                // QuarStoreUpgradeUpdated if that handler is registered, and it calls this method
                // again; the box is then non-empty, so this block is skipped and the recursion
                // stops.
                if (string.IsNullOrEmpty(caller.txtBxQuarStoreLocationUpgrade.Text))
                {
                    this.opt.QuarStoreSize = qSizeME + qSizeMSEC;
                    // TrimEnd drops a trailing separator, e.g. "C:\Product\" becomes "C:\Product",
                    // before the folder is shown and used for the drive lookup.
                    System.Diagnostics.Trace.WriteLine("Entering install path to text box: " + this.hlp.ProductFolder.TrimEnd('\\'), CATEGORY);
                    InvokeForUI(uiDelegateTxtBox, caller.txtBxQuarStoreLocationUpgrade, this.hlp.ProductFolder.TrimEnd('\\'));
                    // Invoke runs synchronously, so this trace line already sees the new text.
                    System.Diagnostics.Trace.WriteLine("Entering install path to text box: " + caller.txtBxQuarStoreLocationUpgrade.Text, CATEGORY);

                    FileInfo quarFileInfo = new FileInfo(this.hlp.ProductFolder.TrimEnd('\\'));
                    string qRoot = Path.GetPathRoot(quarFileInfo.FullName);

                    this.opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(qRoot);

                    string qFreeSpaceString = string.Format("{0} {1}", this.opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                    InvokeForUI(uiDelegateLabel, caller.lblFreeDiskSpaceUpgrade, qFreeSpaceString);

                    QuarStoreText();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Quarantine Stores size checks failed. LoadQuarDisplayChange() failed with error: " + e.Message, CATEGORY);
            }

        }

        /// <summary>
        /// Reloads only the remoting ports into a brand-new Options object and hands it to the
        /// form, dropping any other values the previous Options held. It expects the same three
        /// entries as LoadRemoting. On failure it returns false and the form's OptionsProp is not
        /// replaced, though this object's opt already has been.
        /// </summary>
        internal bool LoadRemotingPorts()
        {
            try
            {
                opt = new Options();
                opt.ResetLoadValues();
                opt.ResetProcessingValues();
                opt.ResetValues();

                RemotingPorts ports = new RemotingPorts();
                ports = ports.Load();

                opt.RemotingPortsLoad.Clear();
                for (int i = 0; i < ports.PortList.Count; i++)
                    opt.RemotingPortsLoad.Add(ports.PortList[i].Port);

                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortBackend, ports.PortList[0].Port.ToString());
                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortAttend, ports.PortList[1].Port.ToString());
                InvokeForUI(uiDelegateTxtBox, caller.txtBxPortAVUpdater, ports.PortList[2].Port.ToString());

                InvokeForUI(uiDelegateLabel, caller.lblPortBackend, string.Format(Resources.RES_CheckingPorts, ports.PortList[0].Name));
                InvokeForUI(uiDelegateLabel, caller.lblPortAttendant, string.Format(Resources.RES_CheckingPorts, ports.PortList[1].Name));
                InvokeForUI(uiDelegateLabel, caller.lblPortAVUpdater, string.Format(Resources.RES_CheckingPorts, ports.PortList[2].Name));

                caller.OptionsProp = opt;
                return true;
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Error: Failure whilst Loading Remoting Ports. Returning false to Load Settings.", CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Each call starts a new thread running DeferredWork; nothing joins or stops it.
        /// </summary>
        private void DeferredLoad()
        {
            deferredWorkThread = new Thread(new ThreadStart(DeferredWork));
            deferredWorkThread.Start();

        }
        /// <summary>
        /// Only Exchange 2013 and later need this check; earlier platforms got their status
        /// synchronously in LoadSinksAgents. It tests the cached field, not hlp.
        /// </summary>
        private void DeferredWork()
        {
            if (exchangeInstalled >= MSExchangeInstalled.Exchange2013)
            {
                AgentCheck();
            }
        }

        /// <summary>
        /// Runs on the deferred thread. The agent query runs first, and the thread then waits with
        /// no timeout until ToggleFunctionsForRemoting signals the port check, so both results are
        /// applied together. The picture and the Enable and Disable buttons follow the agent query,
        /// and the email processing group is enabled only if the port check succeeded.
        /// </summary>
        private void AgentCheck()
        {
            PSCall ps = new PSCall(hlp.ExchangeInstalled);
            bool agentsEnabled = ps.CheckAgents();
            rpCheckCompleted.WaitOne();

            if (agentsEnabled)
            {
                InvokeForUI(uiDelegatePicBox, caller.picBoxProductProc, Resources.Green);
                InvokeForUI(uiDelegateEnableControl, caller.btnEnableProductProc, false);
                InvokeForUI(uiDelegateEnableControl, caller.btnDisableProductProc, true);
            }
            else
            {
                InvokeForUI(uiDelegatePicBox, caller.picBoxProductProc, Resources.Red);
                InvokeForUI(uiDelegateEnableControl, caller.btnEnableProductProc, true);
                InvokeForUI(uiDelegateEnableControl, caller.btnDisableProductProc, false);
            }


            if (rpCheckSuccess)
            {
                InvokeForUI(uiDelegateEnableControl, caller.groupBxEmailProc, true);
            }
            else
            {
                InvokeForUI(uiDelegateEnableControl, caller.groupBxEmailProc, false);
            }
        }

        /// <summary>
        /// Sums the two folder sizes, e.g. 120.5 and 30 give 150.5, stores the sum in
        /// QuarStoreSize, and shows "150.5" followed by the megabytes resource.
        /// </summary>
        private void QuarStoreSize()
        {
            Double qSizeME = hlp.GetFolderSize(this.opt.MEQuarStorePathLoad);
            Double qSizeMSEC = hlp.GetFolderSize(this.opt.MSECQuarStorePathLoad);

            Double qSize = qSizeME + qSizeMSEC;

            this.opt.QuarStoreSize = qSize;
            string qSizeStr = string.Format("{0} {1}", qSize, Resources.RES_Megabytes);
            InvokeForUI(uiDelegateLabel, caller.lblQuarStoreSize, qSizeStr);

        }

        /// <summary>
        /// Thin wrapper over the helpers' folder size, used by the upgrade display.
        /// </summary>
        private Double GetQuarSize(string path)
        {
            return hlp.GetFolderSize(path);
        }

        /// <summary>
        /// In each site entry, element 0 is parsed as the site number, element 1 is the name and
        /// element 2 is the address. Items and Tag are built in the same order, so one index
        /// selects both the text and the number. The entry whose number matches the loaded one is
        /// selected and its address stored; with no match, index 0 is selected. A non-numeric
        /// number makes int.Parse throw, and the method returns false.
        /// </summary>
        private bool PopulateWebsites()
        {
            try
            {
                System.Collections.ArrayList allSites = iisVirDir.ListWebSites();

                System.Collections.ArrayList iisSiteNames = new System.Collections.ArrayList();
                List<string> iisSiteList = new List<string>();

                int selectedIndex = 0;
                for (int i = 0; i < allSites.Count; i++)
                {
                    string[] site = (string[])allSites[i];
                    int siteNum = int.Parse(site[0]);
                    if (siteNum == uiSettings.WebSiteNumLoad)
                    {
                        selectedIndex = i;
                        uiSettings.WebAddressIISLoad = site[2];
                    }
                    iisSiteNames.Add(siteNum);
                    // E.g. {"1", "Default Web Site", "server01"} shows as "Default Web Site
                    // (server01)"; Read and UIModeUpdated later take the text between the last
                    // parentheses back out.
                    iisSiteList.Add(site[1] + " (" + site[2] + ")");
                }

                UIDelegateComboBox uiDelCmbBox = new UIDelegateComboBox(UIupdateComboBox);
                // The order matters: the items come first, then the Tag call selects index 0,
                // which needs at least one item, and then the matching index is selected.
                InvokeForUI(uiDelCmbBox, caller.cmbWebsites, iisSiteList);
                UIDelegateComboBoxTag uiDelCmbBoxTg = new UIDelegateComboBoxTag(UIupdateComboBoxTag);
                InvokeForUI(uiDelCmbBoxTg, caller.cmbWebsites, iisSiteNames);
                UIDelegateCombo uiDelCmb = new UIDelegateCombo(UIupdateComboBoxIndex);
                InvokeForUI(uiDelCmb, selectedIndex);

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: Populate websites failed: " + e.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Copies edited control values into opt and uiSettings. The three ports are always read,
        /// so opt.RemotingPorts gets three entries in backend, attendant, AV updater order. Other
        /// settings are skipped in remoting-port switch mode, while the directory settings are
        /// always updated. It reads control properties directly rather than through InvokeForUI,
        /// and it needs Load to have created uiSettings and remoteDir.
        /// </summary>
        internal void Read()
        {
            opt.ResetValues();

            // read the remoting port value from the text bx

            try
            {
                // Text that is not a valid integer, e.g. "80a", "" or "99999999999", becomes -1,
                // so each port keeps its position; "8080" gives 8080.
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortBackend.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }

            try
            {
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortAttend.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }

            try
            {
                opt.RemotingPorts.Add(Convert.ToInt32(caller.txtBxPortAVUpdater.Text));
            }
            catch
            {
                opt.RemotingPorts.Add(-1);
            }

            // if in remoting port switch over no need to save other settings
            if (!caller.RemotingPortSwitchMode)
            {

                opt.EnableDebugLogging = caller.chkEnableDebug.Checked;
                opt.KeepEmailCopy = caller.chkKeepCopy.Checked;
                opt.FailedMailsNotify = caller.chkFMNotify.Checked;

                // Local mode only changes the flags; IIS mode also reads the directories, the site
                // and the addresses.
                if (caller.radioBtnCassini.Checked)
                {
                    opt.UIMode = MECuiModes.LOCALMode;
                    uiSettings.LocalUIMode = true;
                    uiSettings.IISUIMode = false;
                }
                else
                {
                    opt.UIMode = MECuiModes.IISMODE;
                    uiSettings.LocalUIMode = false;
                    uiSettings.IISUIMode = true;

                    uiSettings.VirtualDir = caller.txtBxVirtualDir.Text;
                    uiSettings.RssVirtualDir = caller.txtBxRssVirtualDir.Text;
                    // The site number comes from the Tag list at the selected index, which relies
                    // on PopulateWebsites having built Tag in item order; a selected index of -1
                    // makes this line throw.
                    uiSettings.WebSiteNum = Convert.ToInt32(((System.Collections.ArrayList)caller.cmbWebsites.Tag)[caller.cmbWebsites.SelectedIndex]);
                    uiSettings.WebAddress = caller.txtBxIISAddress.Text;

                    // Takes the text between the last "(" and the last ")": "Default Web Site
                    // (server01)" gives "server01", so the root becomes "server01/".
                    uiSettings.WebAddressRoot = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, (caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1)) + "/";

                    // The same address followed by the RSS directory, e.g. "server01/" and "rss"
                    // give "server01/rss".
                    uiSettings.RssWebAddress = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, (caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1)) + "/" + caller.txtBxRssVirtualDir.Text;
                }

                // Whichever quarantine tab LoadQuarStore left in place decides which boxes supply
                // the path and URL; the upgrade flag is read only in the upgrade case.
                if (caller.tabcontrol.Contains(caller.tabPageQuarantineUpgrade))
                {
                    this.opt.IsUpgradeFromMSEC_ME = caller.chkUpgradeFromMe_Msec.Checked;
                    opt.QuarStorePath = caller.txtBxQuarStoreLocationUpgrade.Text;
                    opt.QuarStorePublicUrl = caller.txtBxQuarPublicURLUpgrade.Text;
                }
                else
                {
                    opt.QuarStorePath = caller.txtBxQuarStoreLocation.Text;
                    opt.QuarStorePublicUrl = caller.txtBxQuarPublicURL.Text;
                }



            }

            // Runs in both modes, and receives the form so the directory object can read its own
            // controls.
            remoteDir.updateADSettings(caller);

        }

        /// <summary>
        /// Runs the delegate on the form's UI thread through Control.Invoke, which waits until the
        /// delegate finishes; this is how steps running on other threads write to controls. Nothing
        /// runs once the form reports it is closing, and a disposed form is only traced as a
        /// warning. Other exceptions from the delegate reach the calling step's catch.
        /// </summary>
        private void InvokeForUI(Delegate method, params Object[] objects)
        {
            if (!caller.formClosing)
            {
                try
                {
                    caller.Invoke(method, objects);
                }
                catch (ObjectDisposedException e)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: InvokeForUI: MainForm was disposed: " + e.Message, CATEGORY);
                }
            }
        }

        //"safely" update the controls from the threads created by other classes
        private void UIupdateCheckBoxes(CheckBox chkBox, bool flag)
        {
            chkBox.Checked = flag;
        }

        private void UIupdateRadioBtn(RadioButton radioBtn, bool state)
        {
            radioBtn.Checked = state;
        }

        private void UIupdateTextBox(TextBox txtBox, string text)
        {
            txtBox.Text = text;
        }

        private void UIupdateTextBox(Label label, string text)
        {
            label.Text = text;
        }

        private void UIupdateTSLabel(ToolStripStatusLabel tsStatusLabel, string text)
        {
            tsStatusLabel.Text = text;
        }

        private void UIupdateTSBar(ToolStripProgressBar bar, int progress)
        {
            bar.Value = progress;
        }

        private void UIupdateLabel(Label label, string text)
        {
            label.Text = text;
        }

        private void UIhideControl(Control control, bool visible)
        {
            control.Visible = visible;
        }

        private void UIenableControl(Control control, bool flag)
        {
            control.Enabled = flag;
        }

        private void UIupdateControlColor(Control control, Color color)
        {
            control.ForeColor = color;
        }


        /// <summary>
        /// Replaces all existing items with the given list, keeping its order.
        /// </summary>
        private void UIupdateComboBox(ComboBox comboBox, List<string> items)
        {
            comboBox.Items.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                comboBox.Items.Add(items[i]);
            }
        }

        /// <summary>
        /// Selecting index 0 raises SelectedIndexChanged, so UIModeUpdated runs here if it is
        /// already registered; PopulateWebsites then sets the matching index.
        /// </summary>
        private void UIupdateComboBoxTag(ComboBox comboBox, System.Collections.ArrayList items)
        {
            comboBox.Tag = items;
            comboBox.SelectedIndex = 0;
        }

        private void UIupdateComboBoxIndex(int selectedIndex)
        {
            caller.cmbWebsites.SelectedIndex = selectedIndex;
        }

        private void UIupdateGroupBox(System.Windows.Forms.GroupBox groupBox, bool state)
        {
            groupBox.Enabled = state;
        }

        private void UIupdatePicBox(PictureBox picBox, Image image)
        {
            picBox.Image = image;
        }

        private void UIbuttonState(Button button, bool state)
        {
            button.Enabled = state;
        }

        private void UITabControlState(TabControl tabCtrl, bool state)
        {
            tabCtrl.Enabled = state;
        }

        /// <summary>
        /// Enables the IIS group only while IIS is checked. It is attached to both radio buttons,
        /// so a switch runs it twice, and both runs read the IIS button's current state.
        /// </summary>
        private void RadioBtnUIModeCheckedChanged(object sender, EventArgs e)
        {
            bool state = false;

            state = caller.radioBtnIIS.Checked;
            InvokeForUI(uiDelegateEnableControl, caller.groupBxIISConfig, state);
        }

        /// <summary>
        /// Sets the standard LDAP-over-SSL port 636 when SSL is checked and plain LDAP port 389
        /// when it is not, overwriting any port the user typed; this also raises the port box's
        /// TextChanged handlers.
        /// </summary>
        private void RemoteDirSSL_CheckedChanged(object sender, EventArgs e)
        {
            if (caller.chkRDirSSL.Checked)
            {
                InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirPort, "636");
            }
            else
            {
                InvokeForUI(uiDelegateTxtBox, caller.txtBxRDirPort, "389");
            }
        }

        // updates the GUI to reflect that settings have been made
        private void SettingsUpdated(object sender, EventArgs e)
        {
            // Only enables Apply; no value is read until Read runs.
            try
            {
                InvokeForUI(uiDelegateEnableControl, caller.btnApply, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: SettingsUpdated: Exception during Settings Updated: {0}",ex.Message), CATEGORY);
            }
        }

        // updates the GUI to reflect that settings have been made
        internal void UIModeUpdated(object sender, EventArgs e)
        {
            // Enables Apply and rebuilds the IIS address from the selected site's address and the
            // virtual directory, e.g. "Default Web Site (server01)" and "app" give "server01/app".
            // If the combo text has no parentheses, both LastIndexOf calls return -1, the computed
            // length is -1, Substring throws, and the exception is only traced.
            try
            {
                InvokeForUI(uiDelegateEnableControl, caller.btnApply, true);

                string address = caller.cmbWebsites.Text.Substring(caller.cmbWebsites.Text.LastIndexOf("(") + 1, (caller.cmbWebsites.Text.LastIndexOf(")") - caller.cmbWebsites.Text.LastIndexOf("(") - 1)) + "/" + caller.txtBxVirtualDir.Text;

                UIDelegateTextBox uiDelTxtBx = new UIDelegateTextBox(UIupdateTextBox);
                InvokeForUI(uiDelTxtBx, caller.txtBxIISAddress, address);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: UIupdated: Exception during UI Update: {0}",ex.Message), CATEGORY);
            }
        }

        // updates the GUI to reflect that settings have been made
        private void QuarStoreUpdated(object sender, EventArgs e)
        {
            // Enables Apply and decides whether to move each store by substring test: a loaded
            // path that contains the typed text counts as unchanged. E.g. a loaded "D:\Quar\MSEC"
            // with typed "D:\Quar" means no move, while "E:\Quar" means a move. Free space is then
            // read for the typed path's drive, and the label colour is refreshed.
            try
            {
                InvokeForUI(uiDelegateEnableControl, caller.btnApply, true);

                string path = caller.txtBxQuarStoreLocation.Text;
                opt.MoveMSECQuarStore = !opt.MSECQuarStorePathLoad.Contains(path);
                opt.MoveMEQuarStore = !opt.MEQuarStorePathLoad.Contains(path);

                FileInfo quarFileInfo = new FileInfo(caller.txtBxQuarStoreLocation.Text);
                string qRoot = Path.GetPathRoot(quarFileInfo.FullName);

                opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(qRoot);
                string qFreeSpaceString = string.Format("{0} {1}", hlp.GetDriveFreeSpace(qRoot).ToString(), Resources.RES_Gigabytes);
                InvokeForUI(uiDelegateLabel, caller.lblFreeDiskSpaceVal, qFreeSpaceString);
                QuarStoreText();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: QuarStoreUpdated: Exception during Quar Store Location change: {0}",ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Applies the same move rule to the upgrade location, then refreshes the upgrade tab
        /// through LoadQuarDisplayChange before reading free space for the new drive. It does not
        /// enable Apply itself.
        /// </summary>
        private void QuarStoreUpgradeUpdated(object sender, EventArgs e)
        {
            try
            {
                string path = caller.txtBxQuarStoreLocationUpgrade.Text;
                opt.MoveMSECQuarStore = !opt.MSECQuarStorePathLoad.Contains(path);
                opt.MoveMEQuarStore = !opt.MEQuarStorePathLoad.Contains(path);
                LoadQuarDisplayChange();

                FileInfo quarFileInfo = new FileInfo(path);
                string qRoot = Path.GetPathRoot(quarFileInfo.FullName);

                opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(qRoot);
                string qFreeSpaceString = string.Format("{0} {1}", opt.QuarStoreFreeSpace.ToString(), Resources.RES_Gigabytes);
                InvokeForUI(uiDelegateLabel, caller.lblFreeDiskSpaceUpgrade, qFreeSpaceString);
                QuarStoreText();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: QuarStoreUpgradeUpdated: Exception during Quar Store Location change: {0}",ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Free space below 0.5, shown with the gigabytes unit, turns both labels red: 0.4 is red
        /// and 0.5 is normal. Any other value uses the system ControlText colour.
        /// </summary>
        private void QuarStoreText()
        {
            if (opt.QuarStoreFreeSpace < 0.5)
            {
                InvokeForUI(uiDelegateControlColor, caller.lblFreeDiskSpace, Color.Red);
                InvokeForUI(uiDelegateControlColor, caller.lblFreeDiskSpaceVal, Color.Red);
            }
            else
            {
                InvokeForUI(uiDelegateControlColor, caller.lblFreeDiskSpace, Color.FromKnownColor(KnownColor.ControlText));
                InvokeForUI(uiDelegateControlColor, caller.lblFreeDiskSpaceVal, Color.FromKnownColor(KnownColor.ControlText));
            }
        }

        private void UpgradeCheckBoxChanged(object sender, EventArgs e)
        {
            try
            {
                // Attached to Click, and its only effect is to enable Apply.
                InvokeForUI(uiDelegateEnableControl, caller.btnApply, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: QuarStoreUpdated: Exception during Quar Store Location change: {0}",ex.Message), CATEGORY);
            }
        }

        private void RemoteDirectoryChanged(object sender, EventArgs e)
        {
            // The test button is enabled only when both the host box and the port box hold some
            // text; their contents are not validated here.
            if (caller.txtBxRDirHost.Text.Length > 0 && caller.txtBxRDirPort.Text.Length > 0)
            {
                InvokeEnableControl(caller.btnRDirTest, true);
            }
            else
            {
                InvokeEnableControl(caller.btnRDirTest, false);
            }
        }

        // Events are registered to switchboard as necessary so that action is taken if the user attemps to cancel the switchboard
        internal void RegisterEvents()
        {
            // Handlers apply only from this call onward, so values written earlier, such as by
            // Load, do not trigger them. Each call adds another set of subscriptions. Several
            // remote directory controls subscribe SettingsUpdated twice in this list, so it runs
            // twice per change; since it only enables Apply, the result is the same.
            caller.chkFMNotify.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.chkKeepCopy.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.chkEnableDebug.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortBackend.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortAttend.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxPortAVUpdater.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxQuarPublicURL.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxQuarPublicURLUpgrade.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirPort.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirHost.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirPassword.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirUser.TextChanged += new EventHandler(SettingsUpdated);
            caller.chkRDirSSL.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.chkRDirSSL.CheckedChanged += new EventHandler(RemoteDirSSL_CheckedChanged);
            caller.radioBtnCassini.CheckedChanged += new EventHandler(UIModeUpdated);
            caller.radioBtnIIS.CheckedChanged += new EventHandler(UIModeUpdated);
            caller.cmbWebsites.SelectedIndexChanged += new EventHandler(UIModeUpdated);
            caller.txtBxVirtualDir.TextChanged += new EventHandler(UIModeUpdated);
            caller.txtBxRssVirtualDir.TextChanged += new EventHandler(UIModeUpdated);
            caller.radioBtnCassini.CheckedChanged += new EventHandler(RadioBtnUIModeCheckedChanged);
            caller.radioBtnIIS.CheckedChanged += new EventHandler(RadioBtnUIModeCheckedChanged);
            caller.txtBxQuarStoreLocation.TextChanged += new EventHandler(QuarStoreUpdated);
            caller.txtBxQuarStoreLocationUpgrade.TextChanged += new EventHandler(QuarStoreUpgradeUpdated);
            caller.chkUpgradeFromMe_Msec.Click += new EventHandler(UpgradeCheckBoxChanged);
            caller.txtBxRDirPort.TextChanged += new EventHandler(RemoteDirectoryChanged);
            caller.txtBxRDirHost.TextChanged += new EventHandler(RemoteDirectoryChanged);
            caller.txtBxRDirHost.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirPort.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirUser.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxRDirPassword.TextChanged += new EventHandler(SettingsUpdated);
            caller.chkRDirSSL.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.txtBxLandetroDirHost.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxLandetroDirPort.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxLandetroDirUser.TextChanged += new EventHandler(SettingsUpdated);
            caller.txtBxLandetroDirPassword.TextChanged += new EventHandler(SettingsUpdated);
            caller.chkLandetroDirSSL.CheckedChanged += new EventHandler(SettingsUpdated);
            caller.txtBxLandetroDirWCFPort.TextChanged += new EventHandler(SettingsUpdated);
        }

        internal void EnableFunctions()
        {
            // Apply is not touched here, so it stays disabled until a change handler enables it.
            InvokeForUI(uiDelegateEnableControl, caller.btnOK, true);
            InvokeForUI(uiDelegateEnableControl, caller.btnCancel, true);
            UIDelegateTabCtrl uiDelTabCtrl = new UIDelegateTabCtrl(UITabControlState);
            InvokeForUI(uiDelTabCtrl, caller.tabcontrol, true);
        }
        internal void DisableFunctions()
        {
            // Disables OK, Cancel, Apply and the whole tab control.
            InvokeForUI(uiDelegateEnableControl, caller.btnOK, false);
            InvokeForUI(uiDelegateEnableControl, caller.btnCancel, false);
            InvokeForUI(uiDelegateEnableControl, caller.btnApply, false);
            UIDelegateTabCtrl uiDelTabCtrl = new UIDelegateTabCtrl(UITabControlState);
            InvokeForUI(uiDelTabCtrl, caller.tabcontrol, false);
        }

        internal void ToggleFunctionsForRemoting(bool state) // disable all the functionality while checking remoting ports
        {
            // Turns the settings groups and OK off or on around a remoting-port check and passes
            // the result to AgentCheck. When state is true, the IIS group returns to
            // GroupBxIISConfigState, and the remote directory group is enabled only for non-local
            // AD, which needs remoteDir to be loaded. The flag is stored before the event is set,
            // so the released thread sees it.
            InvokeForUI(uiDelegateEnableControl, caller.groupBxUIMode, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxEmailBackup, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxTracing, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxClearTracing, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxQuar, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxQuarUrl, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxQuarUpg, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxQuarUrlUpg, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxFMNotify, state);
            InvokeForUI(uiDelegateEnableControl, caller.btnOK, state);
            InvokeForUI(uiDelegateEnableControl, caller.btnMteSpecifyUserAccount, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxMTEF, state);
            InvokeForUI(uiDelegateEnableControl, caller.groupBxEmailProc, state);
            if (state)
            {
                InvokeForUI(uiDelegateEnableControl, caller.groupBxIISConfig, GroupBxIISConfigState);
                if (!remoteDir.ADSettingsLoad.IsLocalAD)
                {
                    InvokeForUI(uiDelegateEnableControl, caller.groupBxRDir, state);
                }
            }
            else
            {
                InvokeForUI(uiDelegateEnableControl, caller.groupBxIISConfig, false);
            }
            this.rpCheckSuccess = state;
            this.rpCheckCompleted.Set();
        }

        internal void InvokeUpdateLabel(Label label, string labelText)
        {
            // These wrappers let code outside this class write controls through InvokeForUI, with
            // the same closing and disposal checks.
            InvokeForUI(uiDelegateLabel, label, labelText);
        }
        internal void InvokeUpdatePicBox(PictureBox picBox, Image image)
        {
            InvokeForUI(uiDelegatePicBox, picBox, image);
        }
        internal void InvokeEnableControl(Control control, bool flag)
        {
            InvokeForUI(uiDelegateEnableControl, control, flag);
        }
    }
}
