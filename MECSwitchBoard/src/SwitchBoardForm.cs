/*
 * Runs the main settings window. At startup it loads the current settings, checks the web host and
 * the remoting ports on background workers, and decides whether to exit or enter port switch mode.
 * To apply a change, it asks the user which services will restart, which builds controlServices,
 * and then runs a fresh Operations instance on the worker BackgroundWorker. A separate polling
 * thread copies the progress and status fields onto StatusForm every 500 ms while that work runs.
 * The enableFormClose flag blocks closing whenever a background operation or the users form is
 * active.
 */
using SelraNix.ML.MECS;
using LANDETRO.Common.Win.Localization;
using MECSwitchBoard.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MECSwitchBoard
{
    public partial class SwitchBoardForm : System.Windows.Forms.Form
    {
        #region Fields

        /// <summary>
        /// Trace category passed to every Trace.WriteLine here except the one in the no-change
        /// branch of Apply.
        /// </summary>
        private const string CATEGORY = "Switchboard";

        /// <summary>
        /// Assigned only through HelpersProp, never created here. It is used for directory
        /// availability, user mode, install type and the configuration service.
        /// </summary>
        internal Helpers hlp;
        /// <summary>
        /// Assigned through OptionsProp. Apply compares its current values with their *Load
        /// counterparts to detect changes, and the button handlers set its action flags before
        /// StartWork.
        /// </summary>
        private Options opt;
        /// <summary>
        /// Supplies the two web addresses compared by the host check and the SettingsChanged test
        /// used in Apply.
        /// </summary>
        private UIModeSettings uiSettings;
        private IISVirtualDirectory.IISVirDir iisVirDir;
        private RemoteDirectory remoteDir;
        /// <summary>
        /// Replaced on every StartWork so each run sees the current opt flags and controlServices.
        /// Worker_DoWork calls Master on whichever instance was stored last.
        /// </summary>
        private Operations op;
        /// <summary>
        /// Created in Load with this form. It loads and reloads settings, enables or disables
        /// controls, and marshals control updates for the port check.
        /// </summary>
        private Settings settings;

        // Status Thread fields
        private ManualResetEvent stopEvent;
        /// <summary>
        /// Poller started by RunStatus that pushes progress and status to statusForm; it is aborted
        /// in Worker_RunWorkerCompleted.
        /// </summary>
        private Thread statusThread;
        /// <summary>
        /// UpdateStatus writes progress and status, and DisplayStatus reads them every 500 ms on
        /// another thread, with no lock around the pair.
        /// </summary>
        private int progress;
        private string status;
        /// <summary>
        /// Service names to restart. Each ShowRestartServicesWarning call rebuilds the list from
        /// scratch, and the next StartWork passes it to Operations. A warning must therefore come
        /// before the StartWork that relies on it.
        /// </summary>
        private List<string> controlServices;
        /// <summary>
        /// Null when no status window is open. RunStatus creates it and Worker_RunWorkerCompleted
        /// disposes and clears it.
        /// </summary>
        private StatusForm statusForm;

        private UsersManagementForm usersManagementForm;
        private string msgWinCaption = Resources.MSG_Caption_MECSwitchboard;
        /// <summary>
        /// Set true once a close request is let through; nothing in this class resets it.
        /// </summary>
        internal volatile bool formClosing = false;
        /// <summary>
        /// False while the worker or the users form runs, which makes SwitchBoardForm_FormClosing
        /// cancel closing. It is volatile because Worker_DoWork writes it on a background thread.
        /// </summary>
        private volatile bool enableFormClose = true;
        /// <summary>
        /// Set when btnOK triggers Apply, so the application exits after the work completes, or at
        /// once when nothing changed.
        /// </summary>
        private volatile bool okBtnFormClose = false;
        /// <summary>
        /// Copies of the two upgrade location label texts, refreshed by QuarStoreLocation_Paint on
        /// every paint.
        /// </summary>
        private string quarLocationESEC = string.Empty;
        private string quarLocationAS = string.Empty;
        /// <summary>
        /// Result holder of the latest port check. Each WorkerRemotingPortsChk_DoWork replaces it
        /// and it is null before the first one, so IsFailedStatus and the completion handler need a
        /// check to have run.
        /// </summary>
        private RemotingPortsCheck rpc;

        #endregion

        public SwitchBoardForm()
        {
            // The culture is applied before InitializeComponent, so the resources loaded there by
            // ApplyResources follow whatever culture ApplyCulture sets.
            LocalizationProvider localizationProvider = new LocalizationProvider();
            localizationProvider.ApplyCulture("MailEssentials", "en-EN", LocalizationOrder.GlobalizationFirst);
            InitializeComponent();
        }

        /// <summary>
        /// Remoting is configured before Settings touches any remote object, and then settings are
        /// loaded. When Load succeeds, the tabs are trimmed and the host check starts, which later
        /// chains the port check. Otherwise the port check runs synchronously here to decide
        /// between exiting and port switch mode.
        /// </summary>
        internal void SwitchBoardForm_Load(object sender, EventArgs e)
        {
            // Set Icon.
            this.Icon = Resources.MECSwitchboard;

            // Setup Remoting.
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            // Starts optimistic; Worker_RunWorkerCompleted reads it after each operation to choose
            // between clearing switch mode and showing the rollback message.
            RemotingPortSwitchSuccess = true;

            // Load Settings which don't involve loading the Host Service
            settings = new Settings(this);
            stopEvent = new ManualResetEvent(false);
            // Controls stay disabled until a completion handler turns them back on. On the failure
            // path below, only the three port boxes are re-enabled, by the port check completion.
            settings.ToggleFunctionsForRemoting(false);
            // A true return is the success path, which takes the else branch below;
            // Worker_RunWorkerCompleted reads the same method the same way.
            bool settingsLoaded = settings.Load();
            settings.RegisterEvents();

            // The host service can be offline.
            if (!settingsLoaded)
            {
                // Hmm. Something wrong during the service channel open.
                settings.LoadRemotingPorts();
                // The handlers are called directly, so the check runs synchronously on the UI
                // thread and fills rpc before IsFailedStatus reads it. Neither handler uses the
                // null arguments.
                WorkerRemotingPortsChk_DoWork(null, null);
                WorkerRemotingPortsChk_RunWorkerCompleted(null, null);
                // Example: an attendant state of ServiceRunPortInUse or ServiceRunPortFail keeps
                // the form open in switch mode so another port can be chosen. RetrieveFail or any
                // other state ends the application.
                if (IsFailedStatus())
                {
                    // Ok. Something is seriously wrong. Kill the app.
                    DisplayMsgBox(Resources.MSG_FailedLoadSettings, true);
                }
                else
                {
                    // Must be a port switch that failed.
                    RemotingPortSwitchMode = true;
                }
            }
            else
            {
                // In local AD mode, remove Admin UI tabs.
                RemoveUIComponents();

                // Check consistency of hostname between IIS and reg setting.
                if (!workerWebHostChk.IsBusy)
                {
                    // The host check runs in the background. Its completion re-enables the
                    // remoting controls and starts the port check unless the hostnames differ.
                    workerWebHostChk.RunWorkerAsync();
                }
            }
        }

        // Check if loading remoting port status is a failed status A catastrophic failure like host service failed
        // to load or registry deserialisation failure are not failures in this context.
        private bool IsFailedStatus()
        {
            // A port is taken by an external program if the specific service could not be switched to the new port
            // or state could not be retrieved.
            if (rpc.PortStateAttendant != RemotingPortState.ServiceRunPortInUse &&
                rpc.PortStateAttendant != RemotingPortState.ServiceRunPortFail)
            {
                // The remoting ports has truly failed at the last hurdle implicating that the product is totally
                // hosed.
                return true;
            }

            // There was a remoting port conflict or service error, but we can switchboard for another port.
            return false;
        }

        // Remove the tabs that do not apply to the current directory mode.
        private void RemoveUIComponents()
        {
            // Runs at startup and again after every successful reload. Pages are only ever removed
            // here, never re-added, so pages removed earlier in the session stay removed after a
            // mode change.
            try
            {
                // Without directory availability, tabPageMoveToExchange is removed whatever the
                // directory mode.
                if (!hlp.IsActiveDirectoryAvailable)
                {
                    Trace.WriteLine("Active Directory is NOT available. Removing Exchange Account tab", CATEGORY);
                    tabcontrol.TabPages.Remove(tabPageMoveToExchange);
                }

                // LANDETRO Directory
                if (!remoteDir.ADSettings.IsLocalAD && remoteDir.ADSettings.RemoteAD.IsLANDETRODirectory)
                {
                    Trace.WriteLine("In LANDETRO Directory mode. Removing Exchange Account tab and remote AD tab",
                        CATEGORY);
                    tabcontrol.TabPages.Remove(tabPageMoveToExchange);
                    tabcontrol.TabPages.Remove(tabPageAD);
                }
                else
                {
                    // Every mode other than remote directory service mode drops tabPageLandetroDs,
                    // local AD included.
                    Trace.WriteLine(
                       "In Remote AD mode. Removing Exchange Account tab as LANDETRO Directory would never be compatible with Exchange",
                       CATEGORY);
                    tabcontrol.TabPages.Remove(tabPageLandetroDs);
                }


                // Example: local AD loses tabPageLandetroDs above and tabPageAD here; remote AD without
                // the directory service flag keeps tabPageAD and loses only tabPageLandetroDs.
                if (remoteDir.ADSettings.IsLocalAD)
                {
                    // Remove redundant tab pages in local AD mode
                    tabcontrol.TabPages.Remove(tabPageAD);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as an unassigned hlp or remoteDir, is only traced, and pages
                // removed before it stay removed.
                Trace.WriteLine(string.Format("Error: Error during Remove UI Components process: {0}", e.Message),
                    CATEGORY);
            }
        }

        // Form closing event overloaded to disallow closing form until operation completes.
        private void SwitchBoardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling also stops Application.Exit, which raises FormClosing on open forms, so
            // neither Cancel nor OK can end the program while enableFormClose is false.
            e.Cancel = !enableFormClose;

            if (enableFormClose)
            {
                this.formClosing = true;
            }
        }

        // Cancel button exits the application.
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exit goes through FormClosing, so it is refused while a background operation has
            // closing disabled.
            System.Windows.Forms.Application.Exit();
        }

        // Event handler for dir search for local quarantine store location.
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            // The text box is read-only in the designer, so this dialog is the only way to change
            // the location; Cancel keeps the previous text.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.ShowNewFolderButton = true;

                DialogResult result = fbd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    txtBxQuarStoreLocation.Text = fbd.SelectedPath;
                }
            }
        }

        // Informational dialog message box function.
        private void DisplayMsgBox(string msg, bool applicationExit)
        {
            // Exit is called after the modal box returns, and it still passes through FormClosing,
            // which can cancel it.
            if (applicationExit == true)
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(this, msg + " " + Resources.MSG_AppExit, msgWinCaption, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                LANDETRO.Common.Win.Localization.MessageBox.Show(this, msg, msgWinCaption, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Overload with a caller-chosen icon that never exits; the directory test buttons use it
        /// for their pass and fail messages.
        /// </summary>
        private void DisplayMsgBox(string msg, MessageBoxIcon icon)
        {
            LANDETRO.Common.Win.Localization.MessageBox.Show(this,
                msg,
                msgWinCaption,
                System.Windows.Forms.MessageBoxButtons.OK,
                icon);
        }

        // Open up the security form to add/remove users from the web software group.
        private void BtnACL_Click(object sender, EventArgs e)
        {
            // Closing and the main buttons are disabled before the modeless users form opens.
            // Nothing in this method enables them again; the internal EnableFormClose and
            // EnableACLBtn setters are the way back.
            try
            {
                // Used for blocking SwitchBoard close with Enter keystroke.
                enableFormClose = false;

                // Disable relevant buttons.
                EnableACLBtn = false;

                // Instantiate form class object and show.
                usersManagementForm = new UsersManagementForm(this, hlp);

                // When UserMode equals "ADO", ignoring case, the users form is put in SmtpMode
                // before it is shown.
                if (string.Equals(hlp.UserMode, "ADO", StringComparison.InvariantCultureIgnoreCase))
                {
                    usersManagementForm.SmtpMode = true;
                }

                // Show is modeless, so this handler returns at once while the users form stays
                // open.
                usersManagementForm.Show();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error during User Management process: {0}", ex.Message), CATEGORY);
            }
        }

        // Event handler for test button in GUI to test user configured AD settings
        private void RemoteDirTest_Click(object sender, EventArgs e)
        {
            // Both test buttons run the same TestADSettings call; only the messages differ between
            // the remote AD tab and the directory service tab.
            if (remoteDir.TestADSettings(this))
            {
                DisplayMsgBox(Resources.MSG_RemoteDir_Settings_Pass, MessageBoxIcon.Information);
            }
            else
            {
                DisplayMsgBox(Resources.MSG_RemoteDir_Settings_Fail, MessageBoxIcon.Warning);
            }
        }

        // Event handler for test button in GUI to test user configured LANDETRO Directory settings
        private void btnLandetroDirTest_Click(object sender, EventArgs e)
        {
            // Same test as RemoteDirTest_Click, reported with the directory service messages.
            if (remoteDir.TestADSettings(this))
            {
                DisplayMsgBox(Resources.MSG_LandetroDir_Settings_Pass, MessageBoxIcon.Information);
            }
            else
            {
                DisplayMsgBox(Resources.MSG_LandetroDir_Settings_Fail, MessageBoxIcon.Warning);
            }
        }

        // Event handler for apply button
        // Should be private scope for calling inside Switchboard.
        private void Apply(object sender, EventArgs e)
        {
            try
            {
                // Apply and OK share this handler. It reads the controls into the model first,
                // then compares current values with the values at load to decide which service
                // groups must restart.
                settings.Read();

                bool continueStartWork = false;
                bool debugLogging = false;
                bool backupMailsLogging = false;
                bool failedMailsNotification = false;
                bool quarStorePublicUrlChanged = false;
                bool settingsChanged = false;
                bool remotingPortsChanged = false;
                bool upgradeFromMsecOrMe = false;
                bool quarantineStoreLocation = false;
                bool remoteDirSettingsChanged = false;

                // Port changes are checked in every mode. In switch mode all other flags stay
                // false, so only a port change can lead to a restart.
                remotingPortsChanged = opt.RemotingPortsChanged();

                if (RemotingPortSwitchMode == false)
                {
                    // Remoting ports mode take precedence over all other flags.
                    quarStorePublicUrlChanged = opt.QuarStorePublicUrlChanged();
                    settingsChanged = uiSettings.SettingsChanged();
                    upgradeFromMsecOrMe = opt.IsUpgradeFromMSEC_ME;
                    quarantineStoreLocation = opt.QuarStorePathLoadChanged();
                    remoteDirSettingsChanged = remoteDir.SettingsChanged();

                    // Any other setting changed?
                    if (opt.EnableDebugLogging != opt.EnableDebugLoggingLoad) { debugLogging = true; }
                    // Each flag compares the value at load with the current one, so toggling a box
                    // and then toggling it back counts as no change.
                    if (opt.KeepEmailCopy != opt.KeepEmailCopyLoad) { backupMailsLogging = true; }
                    if (opt.FailedMailsNotify != opt.FailedMailsNotifyLoad) { failedMailsNotification = true; }
                }

                // Need to distinguish between Apply and OK buttons. 
                // If OK btn then close form and exit after service start work.
                Button button = (Button)sender;
                // The button name decides OK versus Apply, so renaming btnOK in the designer would
                // make OK behave like Apply. A sender that is not a Button throws, and the catch
                // below only traces it.
                if (button.Name.CompareTo("btnOK") == 0)
                {
                    okBtnFormClose = true;
                }

                // The branches are exclusive and tested in order. Example: if debug logging and
                // failed-mail notification both changed, this branch is taken, so only the server
                // and MEC groups are listed and RequestPortReleaseWait is true.
                if (debugLogging | backupMailsLogging | remotingPortsChanged)
                {
                    opt.RequestPortReleaseWait = true;
                    if (ShowRestartServicesWarning(true, true, false))
                    {
                        continueStartWork = true;
                    }
                }
                else if (failedMailsNotification | settingsChanged | upgradeFromMsecOrMe | quarantineStoreLocation | quarStorePublicUrlChanged && !debugLogging && !backupMailsLogging)
                {
                    // This is reached only when debug and backup logging are unchanged, so the
                    // trailing && tests always hold; && binds looser than |, so the OR group is
                    // evaluated first. Only the managed service group is listed here.
                    opt.RequestPortReleaseWait = false;
                    if (ShowRestartServicesWarning(false, false, true))
                    {
                        continueStartWork = true;
                    }
                }
                else if (remoteDirSettingsChanged)
                {
                    // Remote directory changes alone restart the server and MEC groups without
                    // waiting for port release.
                    opt.RequestPortReleaseWait = false;
                    if (ShowRestartServicesWarning(true, true, false))
                    {
                        continueStartWork = true;
                    }
                }
                else
                {
                    // No group applies, so no dialog appears and controlServices keeps its
                    // previous list.
                    Trace.WriteLine("No new settings were found.");
                    continueStartWork = false;
                }

                if (continueStartWork == true)
                {
                    // StartWork(true) runs CheckValues first and may return without starting
                    // anything; the Apply button is disabled either way.
                    StartWork(true);
                    btnApply.Enabled = false;
                }
                else if (okBtnFormClose)
                {
                    // Nothing to apply, OK button closes the application.
                    System.Windows.Forms.Application.Exit();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Exception whilst applying changes: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Shared by the enable and disable buttons, which are told apart by control name.
        /// Processing values are reset before the dialog, so answering No still leaves them
        /// cleared. Only the server group restarts, and StartWork(false) skips CheckValues.
        /// </summary>
        private void EnableProductProc(object sender, EventArgs e)
        {
            // Operation is mutually exclusive to other options so reset.
            opt.ResetProcessingValues();

            Button button = (Button)sender;
            if (ShowRestartServicesWarning(true, false, false))
            {
                if (button.Name.CompareTo("btnEnableProductProc") == 0)
                {
                    opt.EnableMEProcessing = true;
                    opt.EnableMSECProcessing = true;
                }
                else
                {
                    opt.DisableMEProcessing = true;
                    opt.DisableMSECProcessing = true;
                }
                StartWork(false);
            }
        }

        /// <summary>
        /// Clearing logs restarts the server and MEC groups; StartWork(false) skips CheckValues.
        /// </summary>
        private void BtnClearLogs_Click(object sender, EventArgs e)
        {
            if (ShowRestartServicesWarning(true, true, false))
            {
                opt.ClearDebugLogs = true;
                StartWork(false);
            }
        }

        private void BtnMteSpecifyUserAccount_Click(object sender, EventArgs e)
        {
            Process wizardProcess = null;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The executable is named without a folder, so the system resolves its location
                // when the process starts.
                startInfo.FileName = "e2k7wiz.exe";
                startInfo.Arguments = "movetoexch";

                wizardProcess = new Process();
                // EnableRaisingEvents must be true for Exited to fire. With no SynchronizingObject
                // set, MteExited runs on a thread-pool thread, not the UI thread.
                wizardProcess.EnableRaisingEvents = true;
                wizardProcess.Exited += new EventHandler(MteExited);
                wizardProcess.StartInfo = startInfo;
                // Start does not wait, so this handler returns while the wizard runs; a failure to
                // start is only traced.
                wizardProcess.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: Launch e2k7wiz failed: " + ex, CATEGORY);
            }
        }

        /// <summary>
        /// Runs after the wizard exits and reads the saved account back from the configuration
        /// service. The password output is discarded, and only a non-empty username updates the
        /// display through settings.UpdateMTEF.
        /// </summary>
        private void MteExited(object sender, EventArgs e)
        {
            try
            {
                string username, pwd;
                IConfiguration cfgService = hlp.GetAntiSpamConfigSrv();
                cfgService.GetMoveToExchangeUsernamePassword(out username, out pwd);
                cfgService = null;

                if (!string.IsNullOrEmpty(username))
                {
                    settings.UpdateMTEF(username);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: Getting Move to Exchange username failed: " + ex, CATEGORY);
            }
        }

        /// <summary>
        /// Builds the restart warning and, as a side effect, the controlServices list that
        /// StartWork hands to Operations; the list is rebuilt even when the user answers No. The
        /// three flags pick the server, MEC and MEC managed groups, each service followed by its
        /// dependents.
        /// </summary>
        private bool ShowRestartServicesWarning(bool bServerServices, bool bMECServices, bool bMECManagedServices)
        {
            // Use verbose services to aid user to check which are running.
            ServicesHelper sh = new ServicesHelper(true);

            // Keep track of which services are to be restarted
            controlServices = new List<string>();

            // Manipulate control strings.
            StringBuilder warnMessage = new StringBuilder(150);
            warnMessage.Append(Resources.MSG_RestartSvc);
            warnMessage.Append("\r\n\r\n");

            // Check if each of the service option buttons are checked or not and create dynamic strings which show
            // services which will be restarted. Populate the service controller list.

            if (bServerServices)
            {
                string serviceName = string.Empty;

                // In switch mode both ExchServices entries are listed, each only when it has a
                // non-blank display name, so a service absent on this machine is skipped.
                if (RemotingPortSwitchMode)
                {
                    // Backend
                    serviceName = sh.ExchServices[0];
                    string serviceDispName = sh.GetServiceDisplayName(serviceName);
                    if (!string.IsNullOrWhiteSpace(serviceDispName))
                    {
                        warnMessage.Append(serviceDispName);
                        controlServices.Add(serviceName);
                        AddDependentServices(serviceName);
                        warnMessage.Append("\r\n");
                    }

                    // Attendant
                    serviceName = sh.ExchServices[1];
                    serviceDispName = sh.GetServiceDisplayName(serviceName);
                    if (!string.IsNullOrWhiteSpace(serviceDispName))
                    {
                        warnMessage.Append(sh.GetServiceDisplayName(serviceName));
                        controlServices.Add(serviceName);
                        
                        AddDependentServices(serviceName);
                        warnMessage.Append("\r\n");
                    }
                }
                else
                {
                    // Single service suffices.
                    if (hlp.ExchangeInstalled < ExchangeInstallType.InstalledOnlyE2K3)
                    {
                        // Example: an install type below InstalledOnlyE2K3 with the hlp SMTP
                        // server flag true leaves serviceName empty, and no server service is added.
                        // Without that flag it is ExchServices[0]; InstalledOnlyE2K3 or above
                        // selects ExchServices[1].
                        if (!hlp.IsUsingGFIMESMTPServer)
                        {
                            serviceName = sh.ExchServices[0];
                        }
                    }
                    else
                    {
                        serviceName = sh.ExchServices[1];
                    }
                    // Exchange Services are Not be required to be restarted in all circumstances, like when just updating
                    // LANDETRO Directory settings.

                    if (!string.IsNullOrWhiteSpace(serviceName))
                    {
                        warnMessage.Append(sh.GetServiceDisplayName(serviceName));
                        controlServices.Add(serviceName);
                        AddDependentServices(serviceName);
                        warnMessage.Append("\r\n");
                    }
                }
            }

            if (bMECServices)
            {
                // Unlike the server group, each MEC service gets a dash prefix and is added even
                // when no display name is found.
                for (int i = 0; i < sh.MECServicesCount; i++)
                {
                    warnMessage.Append(" - ");
                    warnMessage.Append(sh.GetServiceDisplayName(sh.MECServices[i]));
                    controlServices.Add(sh.MECServices[i]);

                    AddDependentServices(sh.MECServices[i]);
                    warnMessage.Append("\r\n");
                }
            }

            if (bMECManagedServices)
            {
                // The managed group follows the same pattern; only the second Apply branch chooses
                // it alone.
                for (int i = 0; i < sh.MECManagedServicesCount; i++)
                {
                    warnMessage.Append(" - ");
                    warnMessage.Append(sh.GetServiceDisplayName(sh.MECManagedServices[i]));
                    controlServices.Add(sh.MECManagedServices[i]);

                    AddDependentServices(sh.MECManagedServices[i]);
                    warnMessage.Append("\r\n");
                }
            }

            warnMessage.Append("\r\n");
            warnMessage.Append(Resources.MSG_Continue);

            // Pop up restart Services Warning box
            DialogResult ret = LANDETRO.Common.Win.Localization.MessageBox.Show(this, warnMessage.ToString(), Resources.MSG_ServiceRestart, System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            // Any answer other than Yes, including closing the box, returns false and the caller
            // starts nothing, though controlServices already holds the new list.
            if (ret == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Add dependent services to the service controller list
        private void AddDependentServices(string serviceName)
        {
            // Get an instance of the services
            try
            {
                // DependentServices lists the services that depend directly on this one, and each
                // is appended after its parent. Example: a service with two dependents adds three
                // names in total. An unknown name makes the controller throw, which is traced and
                // skips only the dependents.
                using (ServiceController sc = new ServiceController())
                {
                    sc.ServiceName = serviceName;

                    // Check if the services have dependents
                    if (sc.DependentServices.Length != 0)
                    {
                        for (int i = 0; i < sc.DependentServices.Length; i++)
                        {
                            controlServices.Add(sc.DependentServices[i].ServiceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Add Dependent Services failed: {0}", ex.Message), CATEGORY);
            }
        }

        // Event handler for local quarantine store location from ME NG / MSEC 2K7 (upgrade only)
        private void BtnBrowseUpgrade_Click(object sender, EventArgs e)
        {
            // Same as BtnBrowse_Click, but for the read-only upgrade location box.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.ShowNewFolderButton = true;

                DialogResult result = fbd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    txtBxQuarStoreLocationUpgrade.Text = fbd.SelectedPath;
                }
            }
        }

        // Event handler to make sure text location doesn't overlap Label size
        private void QuarStoreLocation_Paint(object sender, PaintEventArgs e)
        {
            // The label texts are captured on every paint and drawn by hand with path ellipsis, so
            // a long path loses its middle rather than overrunning the rectangle. The labels are
            // then hidden, so only the painted copies show while label Text stays the source for
            // later paints.
            quarLocationESEC = lblProductESECLocation.Text;
            quarLocationAS = lblProductASLocation.Text;

            // Coordinates are in groupBxQuarUpg client space because this handler is attached to
            // its Paint event, and the second row sits 19 pixels below the first. Moving the
            // labels in the designer does not move the drawn text.
            Rectangle rectESEC = new Rectangle(new Point(127, 44), new Size(270, 13));
            Rectangle rectAS = new Rectangle(new Point(127, 63), new Size(270, 13));

            StringFormat sf = new StringFormat();
            sf.Trimming = StringTrimming.EllipsisPath;

            e.Graphics.DrawString(quarLocationESEC, this.Font, Brushes.Black, rectESEC, sf);
            e.Graphics.DrawString(quarLocationAS, this.Font, Brushes.Black, rectAS, sf);
            sf.Dispose();
            lblProductESECLocation.Visible = false;
            lblProductASLocation.Visible = false;
        }

        #region Properties

        /// <summary>
        /// Setters only: outside code injects these collaborators, and this class never reads them
        /// back through the properties.
        /// </summary>
        internal Helpers HelpersProp { set { hlp = value; } }

        internal Options OptionsProp { set { opt = value; } }

        internal UIModeSettings UISettingsProp { set { uiSettings = value; } }

        internal IISVirtualDirectory.IISVirDir IISvirDirProp { set { iisVirDir = value; } }

        internal RemoteDirectory RemoteDirProp { set { remoteDir = value; } }

        // Enable/Disable form closing
        internal bool EnableFormClose { set { enableFormClose = value; } }

        // Enable/Disable specific buttons and tabs while ACL Grid is running.
        internal bool EnableACLBtn
        {
            set
            {
                // Toggles btnACL, OK, Cancel and the whole tab control together; btnApply is left
                // unchanged.
                btnACL.Enabled = value;
                btnOK.Enabled = value; btnCancel.Enabled = value;
                tabcontrol.Enabled = value;
            }
        }

        /// <summary>
        /// Set after a recoverable port failure at load. While it is true, Apply only looks at port
        /// changes, warnings list both server services, and port messages use the load-error text.
        /// A successful switch clears it.
        /// </summary>
        public bool RemotingPortSwitchMode { get; set; }

        public int RemotingPortBackend { get; set; }

        /// <summary>
        /// Copied to settings.AttendantServicePort after every worker run, so whatever value it
        /// holds then becomes the displayed attendant port.
        /// </summary>
        public int RemotingPortAttendant { get; set; }

        /// <summary>
        /// Set true at load and after the rollback message, and read after each worker run to choose
        /// between clearing switch mode and the rollback message.
        /// </summary>
        public bool RemotingPortSwitchSuccess { get; set; }

        #endregion


        #region Operations Worker Thread Functions

        // Worker Thread Work starts here.
        private void StartWork(bool checkValues)
        {
            // Operations class has to re-instantiate because of different configuration settings..
            op = new Operations(opt, hlp, controlServices, uiSettings, iisVirDir, remoteDir, this);

            // With checkValues true, CheckValues must pass before anything starts; on failure this
            // method returns without a message of its own.
            if (checkValues)
            {
                if (op.CheckValues())
                {
                    // If the worker is still busy, the request is dropped silently, even though op
                    // was already replaced.
                    if (!worker.IsBusy)
                    {
                        // RunStatus comes before RunWorkerAsync so the status form and poller
                        // exist before the operation reports progress.
                        RunStatus();

                        // Run on background thread
                        worker.RunWorkerAsync(checkValues);
                    }
                }
                else
                {
                    return;
                }
            }
            else if (!worker.IsBusy)
            {
                // Push out Status form, setup variables for thread and continuously run the thread.
                RunStatus();

                // Run on background thread
                worker.RunWorkerAsync(checkValues);
            }
        }

        // Background operation worker for service restart and backend switch off/on.
        // No verbose mode because serices deserialisation also is part of this block. Could
        // potentially be a long operation (26s)
        // Updates status log file as well.
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a background thread, and closing stays disabled until
            // Worker_RunWorkerCompleted sets it back. The argument is the boxed checkValues from
            // StartWork.
            settings.DisableFunctions();
            enableFormClose = false;

            // Pass starting argument activation value to Operations.
            op.Master((bool)e.Argument);
        }
        #endregion

        #region Status related Functions

        // A multithreded status form to display MECSwitchboard's operation progress.
        private void RunStatus()
        {
            // A status form that is already open is reused; progress and text are reset only when
            // a new one is created.
            if (statusForm == null)
            {
                progress = 0;
                status = string.Empty;

                statusForm = new StatusForm();
                statusForm.Show();
            }

            // Status updater thread for Tracing class log updates.
            statusThread = new Thread(DisplayStatus);
            // Every call starts a new poller thread, which ends when stopEvent is signalled or
            // when Worker_RunWorkerCompleted aborts it.
            statusThread.Start();
        }

        /// <summary>
        /// Hide and show only toggle visibility, and do nothing when no status form exists.
        /// </summary>
        internal void HideStatus()
        {
            if (statusForm != null)
            {
                statusForm.Invoke(new MethodInvoker(statusForm.Hide));
            }
        }

        internal void ShowStatus()
        {
            if (statusForm != null && !statusForm.Visible)
            {
                statusForm.Invoke(new MethodInvoker(statusForm.Show));
            }
        }

        /// <summary>
        /// Stores values for the poller instead of touching the form. Progress at or above the bar
        /// maximum is ignored, while status is always kept. Example: with Maximum 100, a call with
        /// 100 keeps the old progress but shows the new text. Without a status form, both values
        /// are dropped.
        /// </summary>
        internal void UpdateStatus(int progress, string status)
        {
            if (statusForm != null)
            {
                if (progress < statusForm.progressBar.Maximum)
                {
                    this.progress = progress;
                }
                this.status = status;
            }
        }

        // Display a status on the MECSwitchboard status form
        private void DisplayStatus()
        {
            // WaitOne returns false after each 500 ms timeout, so the loop pushes the latest
            // values twice a second until stopEvent is set.
            while (!stopEvent.WaitOne(500, false))
            {
                statusForm.TriggerUpdate(progress, status);
            }
        }
        #endregion

        #region Background worker events

        // Finished cycle of work in background worker thread.
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once Operations.Master finishes. After settling the switch
            // outcome, it restores controls and closing and ends the poller and status form. It
            // then either exits for OK or reloads settings and reruns the port check.
            if (e.Error != null)
            {
                Trace.WriteLine(string.Format("Error: Background operation failed: {0}", e.Error.Message), CATEGORY);
                DisplayMsgBox(Resources.MSG_InternalError, false);
            }
            else if (RemotingPortSwitchSuccess)
            {
                // Remoting port switch was success. Reset the SwitchBoard status.
                RemotingPortSwitchMode = false;
            }
            else
            {
                // Remoting port switch failed. Rollback operation done. Set the appropriate error state and
                // reload remoting port status.
                if (RemotingPortSwitchMode)
                {
                    // In switch mode the rollback message also asks the application to exit;
                    // otherwise the form stays open.
                    DisplayMsgBox(Resources.MSG_ServiceRunPortRefused_RollbackErr, true);
                }
                else
                {
                    DisplayMsgBox(Resources.MSG_ServiceRunPortRefused_RollbackErr, false);
                }
                RemotingPortSwitchSuccess = true;
            }

            // Reassign rolled back port numbers
            settings.AttendantServicePort = RemotingPortAttendant;
            // Re-enables what Worker_DoWork disabled, plus the remoting controls.
            settings.EnableFunctions();
            settings.ToggleFunctionsForRemoting(true);

            enableFormClose = true;

            // Terminate threads
            if (statusThread.IsAlive)
            {
                // Abort ends the poller, and Join waits up to 5 seconds for it; the reference is
                // cleared only when the thread was still alive.
                statusThread.Abort();
                statusThread.Join(5000);
                statusThread = null;
            }

            // Close down Status form too
            if (statusForm != null)
            {
                // Disposed rather than hidden, so the next RunStatus builds a fresh form with
                // progress back at zero.
                statusForm.Dispose();
                statusForm = null;
            }

            // close form after sucessful exit.
            if (okBtnFormClose)
            {
                // OK exits here, before the reload, so settings are not read back after an OK.
                System.Windows.Forms.Application.Exit();
                return;
            }

            // A failed reload ends the application. Success reapplies the tab removal and repeats
            // the port check to show the new port states.
            if (!settings.Load())
            {
                DisplayMsgBox(Resources.MSG_FailedLoadSettings, true);
            }
            else
            {
                // Always remove the UI components after Load(). Just in case the switches are toggled.
                RemoveUIComponents();

                // Check consitency again after apply button pressed.
                if (!workerRemotingPortsChk.IsBusy)
                {
                    workerRemotingPortsChk.RunWorkerAsync();
                }
            }
        }

        // Check remoting port assignment at startup.
        // If ports unavailable then pop up messages, disable UI components to prevent infringing assigned ports.
        private void WorkerRemotingPortsChk_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each run creates a new RemotingPortsCheck. Its CheckState result is only traced; the
            // completion handler reads CheckStateCompleted and the per-port states instead. When
            // called from Load, it executes on the UI thread.
            rpc = new RemotingPortsCheck();
            if (rpc.CheckState())
            {
                // Successfully checked port states.
                Trace.WriteLine("Remoting Ports Check State complete successfully", CATEGORY);
            }
            else
            {
                // One action of CheckState failed. It doesn't care if just a retrieve or a switch fails. If Switch fails then
                // old port records is retained and host is rolled back to old port.
                Trace.WriteLine("Warning: Remoting Ports Check State failed", CATEGORY);
            }
        }

        /// <summary>
        /// Always re-enables the three port boxes and refreshes their service name labels. Each
        /// port then shows green for ServiceRunPortConn or ServiceRunPortFree, or red with a
        /// message otherwise. Example: backend Free and attendant InUse give one green, one red and
        /// one message. If CheckStateCompleted is false, the pictures keep their old images and a
        /// single failure message appears.
        /// </summary>
        private void WorkerRemotingPortsChk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Enable the port numbers.
            settings.InvokeEnableControl(txtBxPortBackend, true);
            settings.InvokeEnableControl(txtBxPortAttend, true);
            settings.InvokeEnableControl(txtBxPortAVUpdater, true);

            // Update labels.
            settings.InvokeUpdateLabel(lblPortBackend, rpc.ServiceNameBackend);
            settings.InvokeUpdateLabel(lblPortAttendant, rpc.ServiceNameAttendant);
            settings.InvokeUpdateLabel(lblPortAVUpdater, rpc.ServiceNameAVUpdater);

            if (rpc.CheckStateCompleted)
            {
                // We don't care if it is a port  change mode or straight retrieve. The message box may be duplicated.
                // Update the pictures.
                if (rpc.PortStateBackend == RemotingPortState.ServiceRunPortConn ||
                    rpc.PortStateBackend == RemotingPortState.ServiceRunPortFree)
                {
                    // Green
                    settings.InvokeUpdatePicBox(picBoxBackend, Resources.Green);
                }
                else
                {
                    // Red
                    settings.InvokeUpdatePicBox(picBoxBackend, Resources.Red);
                    ReportRemotingPortsFail(rpc.PortStateBackend, rpc.ServiceNameBackend, rpc.PortBackend);
                }

                if (rpc.PortStateAttendant == RemotingPortState.ServiceRunPortConn ||
                    rpc.PortStateAttendant == RemotingPortState.ServiceRunPortFree)
                {
                    // Green
                    settings.InvokeUpdatePicBox(picBoxAttendant, Resources.Green);
                }
                else
                {
                    // Red
                    settings.InvokeUpdatePicBox(picBoxAttendant, Resources.Red);
                    ReportRemotingPortsFail(rpc.PortStateAttendant, rpc.ServiceNameAttendant, rpc.PortAttendant);
                }

                if (rpc.PortStateAVUpdater == RemotingPortState.ServiceRunPortConn ||
                   rpc.PortStateAVUpdater == RemotingPortState.ServiceRunPortFree)
                {
                    // Green
                    settings.InvokeUpdatePicBox(picBoxAVUpdater, Resources.Green);
                }
                else
                {
                    // Red
                    settings.InvokeUpdatePicBox(picBoxAVUpdater, Resources.Red);
                    ReportRemotingPortsFail(rpc.PortStateAVUpdater, rpc.ServiceNameAVUpdater, rpc.PortAVUpdater);
                }

                return;
            }
            else
            {
                DisplayMsgBox(Resources.MSG_RPort_Complete_Fail, false);
            }
        }

        /// <summary>
        /// Selects the last tab, which is tabPageOther because the designer adds it last and
        /// RemoveUIComponents never removes it, then shows the message for the state. Any state
        /// other than the three handled here only switches the tab.
        /// </summary>
        private void ReportRemotingPortsFail(RemotingPortState state, string serviceName, int port)
        {
            // Show remoting tab.
            tabcontrol.SelectTab(tabcontrol.TabCount - 1);

            if (state == RemotingPortState.RetrieveFail)
            {
                DisplayMsgBox(string.Format(Resources.MSG_ServiceFail_Err, serviceName), false);
            }
            else if (state == RemotingPortState.ServiceRunPortFail)
            {
                // The message formats take their arguments in different orders, service then port
                // here and port then service below, so each resource's placeholders must match its
                // call.
                DisplayMsgBox(string.Format(Resources.MSG_ServiceRunPortFail_Err, serviceName, port), false);
            }
            else if (state == RemotingPortState.ServiceRunPortInUse)
            {
                // Remoting ports mode or startup?
                if (RemotingPortSwitchMode)
                {
                    DisplayMsgBox(string.Format(Resources.MSG_ServiceRunPortRefused_LoadErr, port, serviceName), false);
                }
                else
                {
                    DisplayMsgBox(string.Format(Resources.MSG_ServiceRunPortRefused_Err, port, serviceName), false);
                }
            }
        }

        // We always run "consistency" check at startup to avoid hostname redirect problems.
        private void WorkerWebHostChk_DoWork(object sender, DoWorkEventArgs e)
        {
            // new Uri throws on a malformed or relative address. The BackgroundWorker captures the
            // exception, HostNameCheckComplete stays unset, and HostNameCheckFail keeps its
            // previous value for the completion handler.
            Uri uiAddrLoad = new Uri(uiSettings.WebAddressLoad);
            Uri uiAddrLoadIis = new Uri(uiSettings.WebAddressIISLoad);

            // Only the host parts are compared, ignoring case, so hosts MAIL01 and mail01 match
            // even when their ports and paths differ.
            if (uiAddrLoadIis.Host.Equals(uiAddrLoad.Host, StringComparison.InvariantCultureIgnoreCase))
            {
                Trace.WriteLine("Hostnames do match!", CATEGORY);
                uiSettings.HostNameCheckFail = false;
            }
            else
            {
                uiSettings.HostNameCheckFail = true;
                Trace.WriteLine("Warning: Hostnames do not match!", CATEGORY);
                Trace.WriteLine(string.Format("Hostname from registry: {0}", uiAddrLoad.Host), CATEGORY);
                Trace.WriteLine(string.Format("Hostname from IIS: {0}", uiAddrLoadIis.Host), CATEGORY);
            }

            uiSettings.HostNameCheckComplete = true;
        }

        // Always run "consistency" check at startup to avoid hostname redirect problems.
        private void WorkerWebHostChk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Undoes the disable done in Load whether or not the hostnames matched.
            settings.ToggleFunctionsForRemoting(true);

            // On a mismatch the mode-update handler is invoked directly and a warning is shown,
            // and the port check is not started on this path.
            if (uiSettings.HostNameCheckFail)
            {
                settings.UIModeUpdated(null, null);
                DisplayMsgBox(Resources.MSG_UIModeHostNameChange_Warn, false);
            }
            else
            {
                if (!workerRemotingPortsChk.IsBusy)
                {
                    workerRemotingPortsChk.RunWorkerAsync();
                }
            }
        }
        #endregion
    }
}
