/*
 * Applies the configuration changes chosen in the switchboard form by running a fixed sequence of
 * phases. Master stops the controlled services, then runs either the batch steps (remoting ports,
 * debug logging, email copy, failed-mail notification, UI mode, quarantine store move) or the unit
 * steps (ME/MSEC processing, log clearing). It then waits for ports when asked, restarts services,
 * runs deferred work that needs running services, and finally removes old quarantine data. The
 * Options and Helpers objects are shared state, and several steps write flags back into Options
 * that later phases read, so the phase order matters. Status reaches the form through OpMessage,
 * most failures become modal dialogs via ManageError, and CheckValues is a separate entry point
 * that validates user input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using LANDETRO.Common.Win.Localization;
using System.Management.Automation;
using MEC.ConfigurationServices;

namespace MECSwitchBoard
{
    /// <summary>
    /// The class implements the Operations required to achieve the configuration 
    /// requested by the use. This is the thread safe wrapper
    /// </summary>
    internal class Operations
    {
        #region vars and props
        /// <summary>
        /// Names of the services stopped before the work and started after it, in list order both
        /// times; a null or empty list skips both loops entirely.
        /// </summary>
        private List<string> controlServices;
        /// <summary>
        /// Holds each setting twice: the current value and a "Load" value captured earlier.
        /// Comparing the two decides which operations run. This class also writes flags into it
        /// (QuarStoresMoved, Move*QuarStore, Delete*QuarStore) to pass results from one phase to
        /// the next.
        /// </summary>
        private Options opt;
        private Helpers hlp;
        private ServicesHelper svc;
        /// <summary>
        /// May be null. LaunchWork checks for null and LaunchDeferredWork replaces null with a new
        /// instance, but CheckValues dereferences it directly, so it must be set before validation
        /// is called.
        /// </summary>
        private UIModeSettings uiSettings;
        private IISVirtualDirectory.IISVirDir iisVirDir;
        private RemoteDirectory remoteDir;
        /// <summary>
        /// Caption used for every dialog shown by ManageError and DisplayMsgBox.
        /// </summary>
        private string msgWinCaption = MECSwitchBoard.Properties.Resources.MSG_Caption_MECSwitchboard;
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// Last status text sent to the form. Many error paths call OpMessage and then pass this
        /// field to ManageError, so the field must be set before that call. ManageError itself
        /// overwrites it with the recover text at the end.
        /// </summary>
        private string opMessage = string.Empty;
        /// <summary>
        /// Counter that only ever grows for the life of this instance. It reaches the form only
        /// when OpMessage is called, because OpProgress does not notify the form.
        /// </summary>
        private int opProgress = 0;
        /// <summary>
        /// The form that receives status updates and owns the dialogs. It also carries the remoting
        /// port switch state: the RemotingPortSwitchMode gate and the port and success values
        /// written back after a switch.
        /// </summary>
        private SwitchBoardForm caller;
        /// <summary>
        /// Set by LaunchDeferredWork when a deferred step changed something that needs another
        /// service restart. Only that method writes it, and Master reads it after deferred work.
        /// </summary>
        private bool deferredWorkExec = false;
        /// <summary>
        /// Used only when ProcessRemotingPorts finds no Helpers instance and has to build one; the
        /// value is copied into that new instance.
        /// </summary>
        public int AttendantServicePort { get; set; }

        /// <summary>
        /// Destination folder for the ME store under the chosen root. For example, root "D:\Store"
        /// with ProductNameAS "X" gives "D:\Store\X\Quarantine". QuarStoreMove copies into this
        /// folder and PersistQuarantineStore writes this path to the registry, so both must agree.
        /// </summary>
        private string MEQuarStorePath
        {
            get { return Path.Combine(opt.QuarStorePath, hlp.ProductNameAS, "Quarantine"); }
        }
        
        /// <summary>
        /// MSEC counterpart of the ME path, with "QuarStoreFB" as the last segment.
        /// QuarStoreMoveUpgrade builds the same path inline instead of using this property.
        /// </summary>
        private string MSECQuarStorePath
        {
            get { return Path.Combine(opt.QuarStorePath, hlp.ProductNameESEC, "QuarStoreFB"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps references to the objects it is given rather than copies, so changes made through
        /// opt here are visible to any other holder of the same Options object. The ServicesHelper
        /// is the only collaborator created here.
        /// </summary>
        public Operations (Options opt, Helpers hlp, List<string> controlServices, UIModeSettings uiSettings, IISVirtualDirectory.IISVirDir iisVirDir,
            RemoteDirectory remoteDir, SwitchBoardForm caller)
        {
            this.opt = opt;
            this.hlp = hlp;
            this.controlServices = controlServices;
            this.uiSettings = uiSettings;
            this.iisVirDir = iisVirDir;
            this.remoteDir = remoteDir;
            this.svc = new ServicesHelper(false);
            this.caller = caller;
        }

        #endregion

        #region The Main Method
        /// <summary>
        /// This is the Main method logic. The worker will call this method since it is the Operations class entry point. 
        /// Here we call the required methods to achieve the configuration. This class is instantiated and used by the 
        /// BackgroupgWorker class
        /// </summary>
        public void Master ( bool batchWork)
        {
            // Each phase below catches its own exceptions, so one failing step normally does not
            // stop later phases. An exception that does reach this catch skips every remaining
            // phase, including StartServices.
            try
            {
                // The timestamp is taken right after StopServices returns, so the optional
                // port-release wait is measured from the moment services were stopped, not from
                // the start of Master.
                Trace.WriteLine("Master: Started...", CATEGORY);
                //Stop appropriate services
                this.StopServices();
                //We need to wait for the port to be released
                //Record the current time
                DateTime stopServicesTime = System.DateTime.Now;

                //Perform unit work
                if (batchWork)
                    this.LaunchWork();
                else
                    this.LaunchUnitWork();

                //check if we need to wait for Port release
                if (opt.RequestPortReleaseWait)
                {
                    // see how long to wait
                    DateTime postRemoteWorkTime = System.DateTime.Now;

                    //Diff method returns a TimeSpan object.
                    TimeSpan workingTime = postRemoteWorkTime - stopServicesTime;

                    // if working time is less than 30 seconds do, a wait
                    if (workingTime.TotalSeconds < 30)
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.RES_WaitingPorts);
                        // Pads the total time since the stop up to about 30 seconds. For example,
                        // work that took 12.7 s gives TotalSeconds 12.7; the cast truncates it to
                        // 12, so the wait is 18 s. Work lasting 30 s or longer skips the wait
                        // entirely.
                        int waitTime = 30 - (int)workingTime.TotalSeconds;
                        // Blocks the thread that called Master for the whole wait; no other step
                        // in this class runs in the meantime.
                        System.Threading.Thread.Sleep(waitTime * 1000);                        
                    }
                }
                //Start the Services
                this.StartServices();
                //Perform Deferred Work - must be done after services are started
                //Scenarios:
                //IIS->Local WebServer, Restart
                //Quar Store Move, Service Start required
                if (batchWork)
                    this.LaunchDeferredWork();
                //Perform services stop/start again if required
                if (deferredWorkExec)
                {
                    // The second stop/start happens only when a deferred step set the flag. In
                    // unit mode LaunchDeferredWork never runs, so the flag keeps its previous
                    // value, which is false on a fresh instance.
                    this.StopServices();
                    this.StartServices();
                }

                //Perform Clean Up Work - for instance remove the Quar store source location
                this.LaunchCleanUpWork();

                // Shown even when individual steps failed, because those steps already reported
                // their own errors through dialogs or traces.
                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_ChangesApplied);
            }
            catch (Exception ex)
            {
                // The dialog is shown before the trace is written; the user sees only the generic
                // internal error text, while the exception message goes to the trace only.
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                Trace.WriteLine(String.Format("error: General Execption in Master: {0}", ex.Message), CATEGORY);
            }

            Trace.WriteLine("Master: Stopped.", CATEGORY);

        }

        #endregion

        #region LauncheUnitWork
        /// <summary>
        /// This method executes required actions from within the individual panels controls.
        /// </summary>
        private void LaunchUnitWork()
        {
            try
            {
                Trace.WriteLine("Launching unit work...", CATEGORY);
                Trace.WriteLine("EnableMEProcessing: " + opt.EnableMEProcessing.ToString(), CATEGORY);
                // Either flag triggers the call. The methods it reaches test EnableMEProcessing
                // first with an else-if for disable, so if both flags were set, the enable path
                // would win.
                if ( opt.EnableMEProcessing || opt.DisableMEProcessing)
                    this.MEProcessing();

                Trace.WriteLine("EnableMSECProcessing: " + opt.EnableMSECProcessing.ToString(), CATEGORY);
                if (opt.EnableMSECProcessing || opt.DisableMSECProcessing )
                    this.MSECProcessing();

                Trace.WriteLine("ClearDebugLogs: " + opt.ClearDebugLogs.ToString(), CATEGORY);
                // ClearLogs tests the same flag again itself, so calling it when the flag is false
                // would do nothing except bump progress.
                if (opt.ClearDebugLogs )
                    this.ClearLogs();
            }
            catch (Exception ex)
            {
                // Most of the called methods catch their own errors, so this catch handles only
                // what escapes them; any later step in this method is then skipped.
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
        }

        #endregion

        #region LauncheWork
        //This Method executes required actions from within the individual panels controls.
        private void LaunchWork()
        {
            try
            {
                Trace.WriteLine("Launching work...", CATEGORY);
                Trace.WriteLine("Remoting Ports Switch", CATEGORY);
                // Remoting ports run first. The form's RemotingPortSwitchMode flag, read next,
                // gates every other batch step.
                if (opt.RemotingPortsChanged())
                {
                    Trace.WriteLine("*** OPERATION: Remoting Ports Switch ***", CATEGORY);
                    this.ProcessRemotingPorts();
                }

                //if Remoting Port switch encountered an issue, skip everything else
                if (!caller.RemotingPortSwitchMode)
                {
                    // RemotingPortSwitchMode is only read here, never written by this class;
                    // ProcessRemotingPorts reports its result through RemotingPortSwitchSuccess
                    // instead.
                    Trace.WriteLine("EnableDebugLogging: " + opt.EnableDebugLogging.ToString(), CATEGORY);
                    // Each toggle below is applied only when its current value differs from the
                    // Load value, so an unchanged setting causes no registry or file writes.
                    if (opt.EnableDebugLogging != opt.EnableDebugLoggingLoad)
                        this.Debug();

                    Trace.WriteLine("KeepEmailCopy: " + opt.KeepEmailCopy.ToString(), CATEGORY);
                    if (opt.KeepEmailCopy != opt.KeepEmailCopyLoad)
                        this.KeepEmailCopy();

                    Trace.WriteLine("FailedMailsNotify: " + opt.FailedMailsNotify.ToString(), CATEGORY);
                    if (opt.FailedMailsNotify != opt.FailedMailsNotifyLoad)
                        this.FailedMailsNotify();

                    Trace.WriteLine("UIMode: " +opt.UIMode, CATEGORY);
                    // A null uiSettings skips the UI mode step here, although LaunchDeferredWork
                    // may still apply a UI mode change later using a fresh instance.
                    if (uiSettings != null && uiSettings.SettingsChanged())
                        this.UIModeConfig();

                    Trace.WriteLine("Quar Store Location Switch", CATEGORY);
                    //scenario: ME and MSEC are installed on the machine in different locations
                    //and user wishes to have a common location for both quar stores
                    //in this case the settings for the application will not be available to 
                    //SwitchBoard - namely the QuarStorePath will not be correct. 
                    //We need to perform the switch using the QuarStorePath applicable to the application
                    if (opt.IsUpgradeFromMSEC_ME)
                    {
                        // Reset before the attempt, so a failed move leaves the flag false and
                        // LaunchDeferredWork does not persist the new paths.
                        opt.QuarStoresMoved = false;
                        Trace.WriteLine("*** OPERATION: Quar Store Upgrade Location Switch ***", CATEGORY);
                        // The upgrade variant decides separately for each store whether it must
                        // move, so it can succeed with only one store copied, or with none.
                        if (this.QuarStoreMoveUpgrade())
                        {
                            opt.QuarStoresMoved = true;
                            Trace.WriteLine(String.Format("Quar Store Location Upgrade switched [{0}](MSEC) and [{1}](ME) to target [{2}]", 
                                opt.MSECQuarStorePathLoad, opt.MEQuarStorePathLoad, opt.QuarStorePath), CATEGORY);
                        }
                    }
                    else if (opt.QuarStorePathLoadChanged())
                    {
                        // Reset for the same reason as the upgrade branch; this branch runs only
                        // when the path differs from the loaded path and the run is not an
                        // upgrade.
                        opt.QuarStoresMoved = false;
                        Trace.WriteLine("*** OPERATION: Quar Store Location Switch ***", CATEGORY);
                        // Unlike the upgrade variant, this copies both stores unconditionally and
                        // sets both move flags on success.
                        if (this.QuarStoreMove())
                        {
                            opt.QuarStoresMoved = true;
                            Trace.WriteLine(String.Format("Quar Store Location switched from [{0}] to [{1}]",
                                opt.QuarStorePathLoad, opt.QuarStorePath), CATEGORY);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
        }
        #endregion

        #region DeferredWork
        private void LaunchDeferredWork()
        {
            try
            {
                Trace.WriteLine("Launching Deferred Work...", CATEGORY);
                // The following operations must be executed after services are restarted
                Trace.WriteLine("UIMode Deferred Work:" + opt.UIMode, CATEGORY);
                // Cleared at the start so the flag reflects only what this deferred pass did, not
                // an earlier run on the same instance.
                this.deferredWorkExec = false;
                // A fresh instance is created only so that SettingsChangedUIMode can be called;
                // what a default instance reports is decided by that class.
                if (this.uiSettings == null)
                    this.uiSettings = new UIModeSettings();
                if (uiSettings.SettingsChangedUIMode())
                {
                    // IIS mode writes UIMODE 0 and local mode writes 1 through SetUIMode. The bool
                    // it returns is not checked, so the restart flag below is set even if the
                    // write failed.
                    if (uiSettings.IISUIMode)
                        this.SetUIMode(0);
                    else
                        this.SetUIMode(1);

                    // Causes Master to stop and start the services a second time after deferred
                    // work.
                    this.deferredWorkExec = true;
                }

                //Persist Quar Store Move
                if (opt.QuarStoresMoved)
                {
                    Trace.WriteLine("Quarantine Store Deferred Work:" + opt.UIMode, CATEGORY);
                    // QuarStoresMoved is true only after a successful copy in LaunchWork. The same
                    // upgrade or path-changed condition is checked again before the new paths are
                    // written.
                    if (opt.IsUpgradeFromMSEC_ME || opt.QuarStorePathLoadChanged())
                    {
                        // PersistQuarantineStore also sets the delete flags that LaunchCleanUpWork
                        // reads, so it has to run before cleanup for the old stores to be removed.
                        this.PersistQuarantineStore();
                        this.deferredWorkExec = true;
                    }
                }

                Trace.WriteLine("Quarantine Store Public URL Update Deferred Work:", CATEGORY);
                if (opt.QuarStorePublicUrlChanged())
                {
                    Trace.WriteLine("*** OPERATION: Quar Store Public URL Update ***", CATEGORY);
                    // Only a successful URL write asks for the second restart; a failed write
                    // changes nothing here and shows no dialog.
                    if (hlp.SetQuarantinePublicURL(opt.QuarStorePublicUrl))
                    {
                        Trace.WriteLine(String.Format("Quar Store Public URL switched from [{0}] to [{1}]",
                            opt.QuarStorePublicUrlLoad, opt.QuarStorePublicUrl), CATEGORY);
                        this.deferredWorkExec = true;
                    }
                }

                //Perform the actual save of the Remote Directory Settings
                if (!remoteDir.ADSettingsLoad.IsLocalAD && remoteDir.SettingsChanged())
                {
                    // Saving happens only when the loaded directory settings were not local and
                    // something changed. SetRemoteAD does not set deferredWorkExec, so saving
                    // directory settings alone causes no second restart.
                    Trace.WriteLine("*** OPERATION: Save Remote Directory settings ***", CATEGORY);                    
                    this.SetRemoteAD();
                }
            }
            catch (Exception ex)
            {
                // OpMessage stores the text that ManageError then shows, so these two calls must
                // stay in this order.
                Trace.WriteLine(String.Format("Error: Error whilst performing Deffered Work: {0}", ex.Message), CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }
        #endregion

        #region CleanUpWork
        private void LaunchCleanUpWork()
        {
            try
            {
                Trace.WriteLine("Launching Clean Up Work...", CATEGORY);
                Trace.WriteLine("Removing Quarantine sorce files...", CATEGORY);
                // Within this class the delete flags are set only by PersistQuarantineStore, from
                // the result of writing the new path. Source stores are therefore removed only
                // after their new location was recorded.
                if (opt.DeleteMeQuarStore || opt.DeleteMsecQuarStore)
                    this.QuarStoreRemoveSource();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Error whilst performing Cleanup Work: {0}", ex.Message), CATEGORY);
                // Same set-then-show order as the deferred work catch, so the dialog shows the
                // internal error text.
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        #endregion

        #region Private modular methods
        /// <summary>
        /// Writes the new store paths through the helpers and uses each write's result as the
        /// delete flag for the old store, so a failed write keeps the source data. The move flags
        /// come from QuarStoreMoveUpgrade (set per store) or QuarStoreMove (both set).
        /// </summary>
        private void PersistQuarantineStore()
        {
            if (opt.MoveMSECQuarStore)
                //persist back in registry
                opt.DeleteMsecQuarStore = hlp.SetMSECQuarantineStorePath(this.MSECQuarStorePath);

            if (opt.MoveMEQuarStore) 
                //persist back in registry
                opt.DeleteMeQuarStore = hlp.SetMEQuarantineStorePath(this.MEQuarStorePath);

        }

        private void MEProcessing()
        {
            Trace.WriteLine("EnableMEProcessing: " + opt.EnableMEProcessing.ToString(), CATEGORY);

            // Relies on MSExchangeInstalled values being ordered by version. Any value ordered at
            // or above Exchange2007, for example Exchange2010, takes the agent path; lower values
            // take the process-list path.
            if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2007)
            {
                Trace.WriteLine("EnableMEProcessing on MS Exchange 2007 or later.", CATEGORY);
                this.MEProcessingE2K7();
            }
            else
            {
                Trace.WriteLine("EnableMEProcessing on NON MS Exchange 2007 or later." + opt.EnableMEProcessing.ToString(), CATEGORY);
                this.MEProcessingNonE2K7();
            }
        }

        private void MSECProcessing()
        {
            // Chooses the same branch as MEProcessing, using the same ordered comparison on the
            // installed version.
            if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2007)
            {
                Trace.WriteLine("EnableMSECProcessing on MS Exchange 2007 or later.", CATEGORY);
                this.MSECProcessingE2K7();
            }
            else
            {
                Trace.WriteLine("EnableMSECProcessing on NON MS Exchange 2007 or later." +
                    opt.EnableMSECProcessing.ToString(), CATEGORY);
                this.MSECProcessingNonE2K7();
            }

            // Runs in addition to the branch above, and only for these four exact values; any
            // other value, including NoExchange, skips the VSAPI step.
            if (hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2000 ||
                hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2003 ||
                hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2007 ||
                hlp.ExchangeInstalled == MSExchangeInstalled.Exchange2010)
            {
                this.VSAPIProcessing();
            }
        }

        /// <summary>
        /// Method to invoke the enabling and disabling of MFE_ME processing Non-E2K7 system.
        /// </summary>
        private void MEProcessingNonE2K7()
        {
            // Reads the command lists from MECProcesses.xml, picks the list for the detected
            // platform and for enable or disable, then runs each command through
            // hlp.CreateProcess. It stops at the first command that fails.
            try
            {
                //Used for if a process returns a failure Result.
                bool result = false;
                bool stopProcess = false;
                string opResult = string.Empty;
                string errorResult = string.Empty; 

                List<MECProcess> processes = new List<MECProcess>();
                MECProcesses mecProcesses = new MECProcesses();

                // Both strings stay empty if neither flag is set; no list is chosen in that case,
                // so processes stays empty and no commands run.
                if (opt.EnableMEProcessing)
                {
                    opResult = MECSwitchBoard.Properties.Resources.RES_EnableME;
                    errorResult = MECSwitchBoard.Properties.Resources.MSG_EnableME_Error;
                }
                else if (opt.DisableMEProcessing)
                {
                    opResult = MECSwitchBoard.Properties.Resources.RES_DisableME;
                    errorResult = MECSwitchBoard.Properties.Resources.MSG_DisableME_Error;
                }
                   

                //Deserialises an xml file into a collection of MecProcesses.
                XmlSerializer ser = new XmlSerializer(typeof(MECProcesses));

                // The relative file name resolves against the process's current directory.
                // FileMode.Open throws if the file is missing, and the catch below turns that into
                // the internal error dialog.
                using (FileStream fs = new FileStream("MECProcesses.xml", FileMode.Open))
                {

                    mecProcesses = (MECProcesses)ser.Deserialize(fs);

                    //Replaces runtime tokens with appropriate strings.
                    mecProcesses.Init(hlp.ProductFolder, hlp.ProductFolderAS, hlp.ProductFolderESEC);

                    // The list is chosen while the file is still open, but the commands run after
                    // the using block has closed it.
                    Platform platform = hlp.GetPlatform();
                    Trace.WriteLine("Platform: " + platform, CATEGORY);

                    // The status message is shown before the platform check, so it appears even
                    // when the platform turns out to be unknown.
                    this.OpMessage(opResult);

                    if (platform == Platform.X86)
                    {
                        if (opt.EnableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Enabling ME processing [Non-E2K7 x86] ***", CATEGORY);
                            processes = mecProcesses.Resolve(mecProcesses.EnableMENonE2K7x86, MECProcesses.GFIPRODUCT.ME);
                        }
                        else if (opt.DisableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Disabling ME processing [Non-E2K7 x86] ***", CATEGORY);
                            processes = mecProcesses.Resolve(mecProcesses.DisableMENonE2K7x86, MECProcesses.GFIPRODUCT.ME);
                        }

                    }

                    if (platform == Platform.X64)
                    {
                        if (opt.EnableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Enabling ME processing [Non-E2K7 x64] ***", CATEGORY);
                            processes = mecProcesses.Resolve(mecProcesses.EnableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME);
                        }
                        else if (opt.DisableMEProcessing)
                        {
                            Trace.WriteLine("*** OPERATION: Disabling ME processing [Non-E2K7 x64] ***", CATEGORY);
                            processes = mecProcesses.Resolve(mecProcesses.DisableMENonE2K7x64, MECProcesses.GFIPRODUCT.ME);
                        }
                    }

                    // For an unknown platform no list is assigned, so processes stays the empty
                    // list created above and the loop below does nothing after the error dialog.
                    if (platform == Platform.Unknown)
                    {
                        this.ManageError(errorResult);
                        Trace.WriteLine("Platform is Unkown. No enable/disable of the processes will take place." + platform, CATEGORY);
                        stopProcess = true;
                    }
                }


                // Commands run one after another. For example, with three commands where the
                // second fails, progress goes up once, the error dialog appears and the third
                // command never runs. The first command's effects are not undone.
                for (int i = 0; i < processes.Count; i++)
                {
                    // ProductFolderAS is passed as the third argument for every ME command; the
                    // MSEC version passes ProductFolderESEC in the same position.
                    result = hlp.CreateProcess(processes[i].Command, processes[i].Argument, hlp.ProductFolderAS);
                    
                    //Loop stops if any process return a failure result.
                    if (!result)
                    {
                        this.ManageError(errorResult);
                        stopProcess = true;
                        break;
                    }

                    //Switchboards Progress bar should be updated everytime a process command line command is launhed.
                    this.OpProgress();
                }
            }
            catch (Exception ex)
            {
                // Set-then-show order: OpMessage stores the text that ManageError displays.
                Trace.WriteLine(string.Format("Error in MEProcessingNonE2K7: {0}", ex.Message), CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        /// <summary>
        /// Method to invoke the enabling and disabling of MFE_MSEC processing Non-E2K7 system.
        /// </summary>
        private void MSECProcessingNonE2K7()
        {
            // Same structure as the ME method, but with more lists to choose from. The NoExchange
            // value selects the IIS lists, and on x64 IsWindows2008 further selects the _2008
            // lists. Commands run with ProductFolderESEC.
            try
            {
                //Used for if a process returns a failure Result.
                bool result = false;
                bool stopProcess = false;
                string opResult = string.Empty;
                string errorResult = string.Empty; 

                List<MECProcess> processes = new List<MECProcess>();
                MECProcesses mecProcesses = new MECProcesses();

                if (opt.EnableMSECProcessing)
                {
                    opResult = MECSwitchBoard.Properties.Resources.RES_EnableMSEC;
                    errorResult = MECSwitchBoard.Properties.Resources.MSG_EnableMSEC_Error;
                }
                else if (opt.DisableMSECProcessing)
                {
                    opResult = MECSwitchBoard.Properties.Resources.RES_DisableMSEC;
                    errorResult = MECSwitchBoard.Properties.Resources.MSG_DisableMSEC_Error;
                }

                //Deserialises an xml file into a collection of MecProcesses.
                XmlSerializer ser = new XmlSerializer(typeof(MECProcesses));

                using (FileStream fs = new FileStream("MECProcesses.xml", FileMode.Open))
                {

                    mecProcesses = (MECProcesses)ser.Deserialize(fs);

                    //Replaces runtime tokens with appropriate strings.
                    mecProcesses.Init(hlp.ProductFolder, hlp.ProductFolderAS, hlp.ProductFolderESEC);

                    Platform platform = hlp.GetPlatform();
                    Trace.WriteLine("Platform: " + platform, CATEGORY);

                    OpMessage(opResult);

                    //Invoke the Platform X86
                    if (platform == Platform.X86)
                    {
                        // Example of the selection: x86 with NoExchange while enabling gives
                        // EnableMSECIISx86; x86 with any other version gives EnableMSECNonE2K7x86.
                        // The x86 branch has no Windows 2008 split.
                        if (opt.EnableMSECProcessing)
                        {
                            //If it is no exchange installed, invoke the IISX86
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.NoExchange)
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x86] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.EnableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [Non-E2K7 x86] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.EnableMSECNonE2K7x86, MECProcesses.GFIPRODUCT.MSEC); 
                            }
                        }
                        else if (opt.DisableMSECProcessing)
                        {
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.NoExchange)
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x86] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.DisableMSECIISx86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [Non-E2K7 x86] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.DisableMSECNonE2K7x86, MECProcesses.GFIPRODUCT.MSEC);
                            }
                        }
                        
                    }

                    //Invoke the Platform X64
                    if (platform == Platform.X64)
                    {
                        if (opt.EnableMSECProcessing)
                        {
                            // Example: x64, NoExchange, IsWindows2008 true, enabling gives
                            // EnableMSECIISx64_2008; the same case with IsWindows2008 false gives
                            // EnableMSECIISx64.
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.NoExchange)
                            {
                                //InVoke for Windows 2008 and above OS
                                if (hlp.IsWindows2008)
                                {
                                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x64 for Windows 2008] ***", CATEGORY);
                                    processes = mecProcesses.Resolve(mecProcesses.EnableMSECIISx64_2008, MECProcesses.GFIPRODUCT.MSEC);
                                }
                                else
                                {
                                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [IIS x64] ***", CATEGORY);
                                    processes = mecProcesses.Resolve(mecProcesses.EnableMSECIISx64, MECProcesses.GFIPRODUCT.MSEC);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Enabling MSEC processing [Non-E2K7 x64] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.EnableMSECNonE2K7x64, MECProcesses.GFIPRODUCT.MSEC);
                            } 
                        }
                        else if (opt.DisableMSECProcessing)
                        {
                            if (hlp.ExchangeInstalled == MSExchangeInstalled.NoExchange)
                            {
                                // InVoke for Windows 2008
                                if (hlp.IsWindows2008)
                                {
                                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x64 for Windows 2008] ***", CATEGORY);
                                    processes = mecProcesses.Resolve(mecProcesses.DisableMSECIISx64_2008, MECProcesses.GFIPRODUCT.MSEC);
                                }
                                else
                                {
                                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [IIS x64] ***", CATEGORY);
                                    processes = mecProcesses.Resolve(mecProcesses.DisableMSECIISx64, MECProcesses.GFIPRODUCT.MSEC);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("*** OPERATION: Disabling MSEC processing [Non-E2K7 x64] ***", CATEGORY);
                                processes = mecProcesses.Resolve(mecProcesses.DisableMSECNonE2K7x64, MECProcesses.GFIPRODUCT.MSEC);
                            } 
                        }
                    }

                    //If the platform could not be detected, stop and show the error message
                    if (platform == Platform.Unknown)
                    {
                        // As in the ME method, nothing is assigned to processes here, so the loop
                        // below runs zero times.
                        this.ManageError(errorResult);
                        Trace.WriteLine("Platform is Unkown. No enable/disable of the processes will take place." + platform, CATEGORY);
                        stopProcess = true;
                    }
                }

                // Stops at the first failing command and leaves earlier commands' effects in
                // place; progress rises once per successful command.
                for (int i = 0; i < processes.Count; i++)
                {
                    result = hlp.CreateProcess(processes[i].Command, processes[i].Argument, hlp.ProductFolderESEC);

                    //Loop stops if any process return a failure result.
                    if (!result)
                    {
                        this.ManageError(errorResult);
                        stopProcess = true;
                        break;
                    }

                    //Switchboards Progress bar should be updated everytime a process command line command is launhed.
                    this.OpProgress();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in MSECProcessingNonE2K7: {0}", ex.Message), CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        private void MEProcessingE2K7()
        {
            try
            {
                //Used for if a process returns a failure Result.
                bool result = false;

                // Enable is tested first, so it takes priority if both flags are set.
                if (opt.EnableMEProcessing)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_EnableME);
                    Trace.WriteLine("*** OPERATION: Enabling ME processing [E2K7] ***", CATEGORY);

                    // A new PSCall is built from the installed version for each call. A false
                    // return from EnableAgents or DisableAgents becomes the enable or disable
                    // error dialog.
                    PSCall call = new PSCall(hlp.ExchangeInstalled);
                    if (!call.EnableAgents("me"))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_EnableME_Error);
                        this.ManageError(opMessage);
                        result = true;
                    }
                }
                else if (opt.DisableMEProcessing)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_DisableME);
                    Trace.WriteLine("*** OPERATION: Disabling ME processing [E2K7] ***", CATEGORY);

                    PSCall call = new PSCall(hlp.ExchangeInstalled);
                    if (!call.DisableAgents("me"))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_DisableME_Error);
                        this.ManageError(opMessage);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in MEProcessingE2K7: {0}", ex.Message), CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
            
        }

        private void MSECProcessingE2K7()
        {
            try
            {
                //Used for if a process returns a failure Result.
                bool result = false;
                // Unlike the ME agent method, progress is bumped here before either branch, so it
                // rises even when neither flag is set.
                this.OpProgress();
                if (opt.EnableMSECProcessing)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_EnableMSEC);
                    Trace.WriteLine("*** OPERATION: Enabling MSEC processing [E2K7] ***", CATEGORY);

                    PSCall call = new PSCall(hlp.ExchangeInstalled);
                    // The "msec" key selects the agents handled here; the ME method passes "me" to
                    // the same calls.
                    if (!call.EnableAgents("msec"))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_EnableMSEC_Error);
                        this.ManageError(opMessage);
                        result = true;
                    }
                }
                else if (opt.DisableMSECProcessing)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_DisableMSEC);
                    Trace.WriteLine("*** OPERATION: Disabling MSEC processing [E2K7] ***", CATEGORY);

                    PSCall call = new PSCall(hlp.ExchangeInstalled);
                    if (!call.DisableAgents("msec"))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_DisableMSEC_Error);
                        this.ManageError(opMessage);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in MSECProcessingE2K7: {0}", ex.Message), CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
           
        }

        private void VSAPIProcessing()
        {
            try
            {
                //Used for if a process returns a failure Result.
                bool result = false;
                this.OpProgress();

                //VSAPI status
                bool enabledStatus = false;
                string libraryFilepath = "";
                string libraryFilename = "";

                // Reads the Library value under the information store's VirusScan key. A missing
                // key or value leaves enabledStatus false. It also stays false when the file name
                // is vespa.dll or vespa_x64.dll in any letter case; any other library name sets it
                // true.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan"))
                {
                    if (rKey != null && rKey.GetValue("Library") != null)
                    {
                        libraryFilepath = rKey.GetValue("Library").ToString();
                        // Only the file name is compared, so the directory part of the registered
                        // path is ignored. For example, a value ending in "\VESPA.DLL" matches and
                        // leaves enabledStatus false.
                        libraryFilename = Path.GetFileName(libraryFilepath);
                        if (libraryFilename.Equals("vespa.dll", StringComparison.InvariantCultureIgnoreCase) ||
                            libraryFilename.Equals("vespa_x64.dll", StringComparison.InvariantCultureIgnoreCase))
                            enabledStatus = false;
                        else
                            // can be a vspa or vspa_x64, but not owned by MEC, so it must be a 3rd party
                            enabledStatus = true;
                    }
                }

                // In both branches the registry is written only when enabledStatus is false. A
                // library registered under any other name is never touched by this method.
                if (opt.EnableMSECProcessing)
                {
                    if (!enabledStatus)
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.RES_EnableMSEC);
                        Trace.WriteLine("*** OPERATION: Enabling VSAPI processing ***", CATEGORY);

                        ConfigurationService ewsConfigService = hlp.GetAntiMalwareConfigSrv();
                        IRule ewsConfig = ewsConfigService.Read("Rule://ews/default");
                        Int32 ewsStoreScanningEnabled = Convert.ToInt32(ewsConfig.GetValue("ENABLED"));
                        ewsConfig.Close();
                        ewsConfigService.UnInit();
                        bool ewsEnabled = (ewsStoreScanningEnabled == 1);
                        Trace.WriteLine(String.Format("EWS Information Store scanning is enabled: {0}", ewsEnabled), CATEGORY);
                        // The negation is passed on. For example, ENABLED 1 writes false and
                        // ENABLED 0 writes true; the disable branch always writes false.
                        if (!hlp.WriteVSAPIRegistryEntry(!ewsEnabled))
                        {
                            result = true;
                        }
                    }
                }
                else if (opt.DisableMSECProcessing)
                {
                    if (!enabledStatus)
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.RES_DisableMSEC);
                        Trace.WriteLine("*** OPERATION: Disabling VSAPI processing ***", CATEGORY);
                        if (!hlp.WriteVSAPIRegistryEntry(false))
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the sibling methods, this catch shows no dialog; the user sees only the
                // status text and the details go to the trace.
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                Trace.WriteLine(String.Format("Error in VSAPIProcessing: {0}", ex.Message), CATEGORY);
            }
        }

        private void ClearLogs()
        {
            try
            {
                this.OpProgress();
                // Repeats the caller's check, so the delete runs only when the flag is set even if
                // this method is called directly.
                if (opt.ClearDebugLogs)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_ClearLogs);
                    Trace.WriteLine("*** OPERATION: Clearing debug logs ***", CATEGORY);
                    if (!hlp.DeleteDebugLogs())
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_ClearLogs_Error);
                        this.ManageError(opMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        private void FailedMailsNotify()
        {
            try
            {
                this.OpProgress();
                // Repeats the caller's comparison, so an unchanged setting only bumps progress.
                if (opt.FailedMailsNotify != opt.FailedMailsNotifyLoad)
                {
                    if (opt.FailedMailsNotify)
                    {
                        Trace.WriteLine("*** OPERATION: Enable Failed Mails Notify option ***", CATEGORY);
                        this.OpMessage(Properties.Resources.MSG_EnableFailedMailsNotify);
                    }
                    else
                    {
                        Trace.WriteLine("*** OPERATION: Disable Failed Mails Notify option ***", CATEGORY);
                        this.OpMessage(Properties.Resources.MSG_DisableFailedMailsNotify);
                    }

                    Trace.WriteLine(String.Format("Failed Mails Notify option setting: {0}",
                            opt.FailedMailsNotify), CATEGORY);
                    // The option is written into Data\ASettings.xml under the attendant product
                    // folder. The catch below shows no dialog, only the internal error status.
                    FailedMailsNotifyOption failedMailsNotifyOption = new FailedMailsNotifyOption();
                    failedMailsNotifyOption.ASettingsFilePath = Path.Combine(hlp.ProductFolderAttendant, @"Data\ASettings.xml");
                    failedMailsNotifyOption.SetOption(opt.FailedMailsNotify);

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
        }

        private void Debug ()
        {
            try
            {
                this.OpProgress();
                bool hasErrors = false;
                if (opt.EnableDebugLogging != opt.EnableDebugLoggingLoad)
                {
                    Trace.WriteLine("*** OPERATION: Enabling debug logging ***", CATEGORY);
                    Trace.WriteLine(String.Format("Enabling debug logging setting: {0}",
                            opt.EnableDebugLogging), CATEGORY);

                    // write value in registry:
                    bool childKeyDebugSetting = false;
                    bool asKeyDebugSetting = false;
                    bool esecKeyDebugSetting = false;
                    bool actKeyDebugSetting = false;
                    bool attKeyDebugSetting = false;
                    bool beKeyDebugSetting = false;
                    bool wwwKeyDebugSetting = false;
                    bool smtpWebHookKeyDebugSetting = false; 
                    // The value is 1 when enabling and 0 otherwise. It is written as the DWORD
                    // "Debug" under the "Config" subkey of eight product registry keys.
                    int debugEnableMode = 0;
                    if (opt.EnableDebugLogging)
                        debugEnableMode = 1;

                    // in ME root
                    childKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKey, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    // in antispam config
                    asKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyAS, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    // in ESEC config
                    esecKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    // Every write is attempted even if an earlier one failed, because the results
                    // are only combined afterwards; one failure does not stop the remaining keys.
                    actKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyActions, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    attKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyAttendant, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    beKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyBackend, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    wwwKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeyWwwConf, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    smtpWebHookKeyDebugSetting = hlp.WriteRegistryEntry(hlp.ProductRegKeySmtpWebHook, "Config",
                        "Debug", debugEnableMode, RegistryValueKind.DWord);

                    // Any single false result marks the whole operation as failed, but the user
                    // still gets only one dialog.
                    if (!childKeyDebugSetting || !asKeyDebugSetting || !esecKeyDebugSetting || !actKeyDebugSetting 
                        || !attKeyDebugSetting || !beKeyDebugSetting || !wwwKeyDebugSetting || !smtpWebHookKeyDebugSetting)
                        hasErrors = true;

                    //get list of all configs to modify
                    List<string> configFiles = new List<string>();
                    // Searches ProductFolder and all its subfolders for .config files, and each
                    // one gets the managed tracing change. An inaccessible subfolder makes
                    // GetFiles throw; the catch then shows only the internal error status, with no
                    // dialog.
                    configFiles.AddRange(Directory.GetFiles(hlp.ProductFolder, "*.config",SearchOption.AllDirectories));
             
                    if (configFiles.Count > 0)
                    {
                        foreach (string configFile in configFiles)
                        {
                            // A failure on one file does not stop the loop; the remaining files
                            // are still changed and the errors are reported together below.
                            if (!hlp.SetManagedTracingSettings(configFile, opt.EnableDebugLogging))
                                hasErrors = true;
                        }
                    }

                    // The dialog text depends on the target state, enable or disable, not on which
                    // key or file failed.
                    if (hasErrors)
                    {
                        if (opt.EnableDebugLogging)
                        {
                            this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_EnableDebug_Error);
                            this.ManageError(opMessage);
                        }
                        else
                        {
                            this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_DisableDebug_Error);
                            this.ManageError(opMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
        }

        private void KeepEmailCopy ()
        {
            try
            {
                bool hasErrors = false;
                this.OpProgress();
                // 1 when keeping copies, 0 otherwise; the same number is written as text or as a
                // DWORD depending on the branch below.
                int keepEmailCopyMode = 0;
                if (opt.KeepEmailCopy)
                {
                    keepEmailCopyMode = 1;
                    Trace.WriteLine("*** OPERATION: Enabling email copy ***", CATEGORY);
                }
                else
                {
                    keepEmailCopyMode = 0;
                    Trace.WriteLine("*** OPERATION: Disabling email copy ***", CATEGORY);
                }

                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_KeepCopy);

                // Versions ordered at or above Exchange2007 store "SourceArchives" in the product
                // config file. Older versions store it as a DWORD under the product key's "Config"
                // subkey.
                if (hlp.ExchangeInstalled >= MSExchangeInstalled.Exchange2007)
                {
                    if (!hlp.WriteToProductConfigFile("SourceArchives", keepEmailCopyMode.ToString()))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_KeepCopy_Error);
                        this.ManageError(opMessage);
                        hasErrors = true;
                    }
                }
                else
                {
                    if (!hlp.WriteRegistryEntry(hlp.ProductRegKey, "Config",
                        "SourceArchives", keepEmailCopyMode, RegistryValueKind.DWord))
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_KeepCopy_Error);
                        this.ManageError(opMessage);
                        hasErrors = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
            
        }

        private void SetRemoteAD()
        {
            try
            {
                this.OpProgress();

                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_RemoteAD);
                //Test if AD is accessible
                if (remoteDir.TestADSettings(this.caller))
                {
                    //Save the ADSettings file
                    if (remoteDir.Save())
                        Trace.WriteLine("The new remote directory settings were successfully saved in ADSettings.xml", CATEGORY);
                    else
                        Trace.WriteLine("Warning: The new remote directory settings were NOT saved in ADSettings.xml", CATEGORY); 
                }
                else
                    this.DisplayMsgBox(MECSwitchBoard.Properties.Resources.MSG_RemoteDir_Settings_Fail, MessageBoxIcon.Warning);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Error: Processing Remote AD settings at SetRemoteAD() encountered exception: {0}", ex.Message), CATEGORY); 
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
            }
            
        }

        /// <summary>
        /// Backs up each listed config file, rewrites every changed port in the config files and
        /// the registry, then saves RemotingPorts.xml and deletes the backups. Any exception
        /// restores the backups and reverts the registry, but only if a port change had already
        /// begun. The form receives the resulting ports and the success flag.
        /// </summary>
        private void ProcessRemotingPorts()
        {
            this.OpMessage(MECSwitchBoard.Properties.Resources.RES_RPortSwitch);
            this.OpProgress();

            List<string> mecConfigFiles = new List<string>();
            List<string> mecConfigFilesBkp = new List<string>();
            bool configChangeHappened = false;
            
            try 
	        {
                // Builds a Helpers instance only when none was supplied, and copies
                // AttendantServicePort into it.
                if (hlp == null)
                {
                    hlp = new Helpers();
                    hlp.AttendantServicePort = AttendantServicePort;
                }

                //Load Remoting Port Settings
                RemotingPorts remotingPorts = new RemotingPorts();
                // Load returns a new instance that replaces the empty one; its ConfigFileList and
                // PortList drive the rest of the method.
                remotingPorts = remotingPorts.Load();

                //First, Backup all files
                for (int i = 0; i < remotingPorts.ConfigFileList.Count; i++)
                {
                    // List entries are relative to ProductFolder, and the backup name adds ".rpc".
                    // For example, "A.config" is backed up as "A.config.rpc".
                    string fileName = Path.Combine(hlp.ProductFolder, remotingPorts.ConfigFileList[i]);
                    string fileBackup = string.Format("{0}{1}", fileName, ".rpc");
                    // Only a missing file is skipped, with a warning; it then never enters either
                    // list, so it is neither edited nor restored. Any other exception goes to the
                    // outer catch before any port changes, so no rollback runs.
                    try
                    {
                        //copy file
                        File.Copy(fileName, fileBackup, true);
                        
                        //always clean up Read-only
                        FileAttributes attributes = File.GetAttributes(fileBackup);
                        // File.Copy keeps the source file's attributes. A read-only backup would
                        // make the later File.Delete throw, which is why the flag is cleared on
                        // the copy.
                        if (attributes.HasFlag(FileAttributes.ReadOnly))
                        {
                            File.SetAttributes(fileBackup, attributes & (~FileAttributes.ReadOnly));
                        }

                        //add to list for easier delete afterwards - use original file path
                        mecConfigFiles.Add(fileName);

                        //Add to list for easier restore of backup file in catch/Exception scenario
                        mecConfigFilesBkp.Add(fileBackup);
                    }
                    catch (FileNotFoundException)
                    {
                        Trace.WriteLine(String.Format("Warning: File [{0}] was NOT found!", fileName), CATEGORY);
                    }
                }
                

                // Index i pairs the old port RemotingPortsLoad[i] with the new port
                // RemotingPorts[i] and with PortList[i], so all three must share length and order.
                // For example, old [8003, 8021] and new [8003, 8030] change only index 1: 8021
                // becomes 8030 in the files and the registry.
                for (int i = 0; i < opt.RemotingPortsLoad.Count; i++)
                {
                    if (opt.RemotingPortsLoad[i] != opt.RemotingPorts[i])
                    {
                        // Set before the first change, so a failure inside the very first switch
                        // still triggers rollback.
                        configChangeHappened = true;
                        //Assign new Remoting Port
                        this.RemotingPortSwitch(mecConfigFiles, opt.RemotingPortsLoad[i], opt.RemotingPorts[i]);

                        //Process Registry Remoting Ports
                        this.RemotingPortSwitchRegistry(opt.RemotingPortsLoad[i], opt.RemotingPorts[i]);

                        // Only entries that changed are updated; the others keep the values loaded
                        // from the file.
                        remotingPorts.PortList[i].Port = opt.RemotingPorts[i];
                    }
                }

                //Save values back into RemotingPorts.xml
                remotingPorts.Save(remotingPorts);



                //Final, cleanup backup files
                for (int i = 0; i < mecConfigFilesBkp.Count; i++)
                {
                    // Backups are deleted only after RemotingPorts.xml has been saved; until then
                    // they stay on disk as the rollback source.
                    File.Delete(mecConfigFilesBkp[i]);
                }

                // Assign them to the last successful values in case we don't move onward. This would assure the UI
                // displays the correct port values
                caller.RemotingPortBackend = opt.RemotingPorts[0];
                // Index 0 feeds the backend port and index 1 the attendant port, so at least two
                // entries are expected. With fewer, the index throws and the catch treats the
                // switch as failed.
                caller.RemotingPortAttendant = opt.RemotingPorts[1];
                caller.RemotingPortSwitchSuccess = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Exception encountered during Remoting Port Switch: {0}", ex.Message), CATEGORY);
                Trace.WriteLine("Reverting back using backup files");
                //Perform restore from Backups
                try
                {
                    // When no port had changed yet, nothing is restored and
                    // RemotingPortSwitchSuccess keeps whatever value it had before.
                    if (configChangeHappened == true)
                    {
                        for (int x = 0; x < mecConfigFilesBkp.Count; x++)
                        {
                            // The original path is the backup path minus its last four characters,
                            // ".rpc"; for example "A.config.rpc" becomes "A.config". The backup is
                            // copied over the original, not moved, and each file's failure is
                            // logged without stopping the others.
                            try
                            {
                                //copy file
                                File.Copy(mecConfigFilesBkp[x], mecConfigFilesBkp[x].Remove(mecConfigFilesBkp[x].Length - 4), true);
                                
                                Trace.WriteLine(String.Format("Rollback from: {0}", mecConfigFilesBkp[x] ), CATEGORY);
                            }
                            catch (Exception exR)
                            {
                                Trace.WriteLine(
                                    String.Format("Error: Rollback of Remoting Port failed during Backup copy to Original of file: {0} with error: {1}", 
                                    mecConfigFilesBkp[x], exR.Message), CATEGORY);
                            }
                        }

                        // Config files are restored whole from the backups, but the registry is
                        // reverted by calling the registry switch with the ports swapped, so new
                        // values go back to old ones.
                        for (int i = 0; i < opt.RemotingPortsLoad.Count; i++)
                        {
                            if (opt.RemotingPortsLoad[i] != opt.RemotingPorts[i])
                            {
                                //Process Registry Remoting Ports
                                try
                                {
                                    // Each index is reverted on its own; a failure here is logged
                                    // and the loop continues with the next changed port.
                                    this.RemotingPortSwitchRegistry(opt.RemotingPorts[i], opt.RemotingPortsLoad[i]);
                                }
                                catch (Exception exR)
                                {
                                    Trace.WriteLine(
                                        String.Format("Error: Rollback of Remoting Port failed during reverting back of registry with error: {0}",
                                             exR.Message), CATEGORY);
                                }
                                
                            }
                        }

                        // Assign them to the backup load values so the UI shows correct port values after rollback
                        caller.RemotingPortBackend = opt.RemotingPortsLoad[0];
                        // The form shows the original ports again and is told the switch failed.
                        caller.RemotingPortAttendant = opt.RemotingPortsLoad[1];
                        caller.RemotingPortSwitchSuccess = false;
                    }
                }
                catch (Exception exR)
                {
                    // Reached if the rollback itself throws outside the per-item handlers; the
                    // failure flag is still set for the form.
                    caller.RemotingPortSwitchSuccess = false;
                    Trace.WriteLine(String.Format("Error: Exception encountered during Rollback of Remoting Port Switch: {0}", exR.Message), CATEGORY);
                }
            }
        }

        /// <summary>
        /// Applies six XPath-based rules to every file, each replacing currentPort with targetPort
        /// in one attribute kind. Only the COMPONENT_URL rule passes true as the last argument.
        /// Exceptions are rethrown so that ProcessRemotingPorts can roll back.
        /// </summary>
        private void RemotingPortSwitch(List<string> mecConfigFiles, int currentPort, int targetPort)
        {
            try
            {
                // Progress rises once per call to this method, not once per file or per rule.
                this.OpProgress();
                for (int i = 0; i < mecConfigFiles.Count; i++)
                {
                    // A new RemotingPort is created for each file and reused for all six rules on
                    // that file.
                    RemotingPort remotingPort = new RemotingPort();
                    //url port switch rule
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.WELLKNOWN_URL, RemotingPortXPathAttributes.URL,
                        currentPort, targetPort, false);

                    //url port switch rule
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.CLIENT_URL, RemotingPortXPathAttributes.URL,
                        currentPort, targetPort, false);


                    //channel port switch
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.CHANNEL_PORT, RemotingPortXPathAttributes.PORT,
                        currentPort, targetPort, false);

                    // more channels - in ESEC.config
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.CLIENT_CHANNEL_PORT, RemotingPortXPathAttributes.PORT,
                        currentPort, targetPort, false);


                    //MEC.Services.config
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.COMPONENT_URL, RemotingPortXPathAttributes.URL,
                        currentPort, targetPort, true);

                    //appSettings for asp.net/cassini
                    remotingPort.Switch(mecConfigFiles[i], RemotingPortXPathQuery.KEY_URL, RemotingPortXPathAttributes.VALUE,
                        currentPort, targetPort, false);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                // A bare throw keeps the original exception and its stack trace for the caller's
                // rollback handler.
                throw;
            }
        }

        private void RemotingPortSwitchRegistry (int currentPort, int targetPort )
        {
            this.OpProgress();
            //They are located in ESEC config and AntispamActions/Config registry keys
            string[] keyNames = { "pftrainingurl", "pftrainurlews", "tickmanurl", "notifhlpurl" };
                     
            // Checks four named values under the antispam key's "Config" subkey. Each non-blank
            // URL whose port equals currentPort is rewritten with targetPort; for example, a URL
            // on 8021 becomes the same URL on 8030 when switching from 8021 to 8030.
            for (int i = 0; i < keyNames.Length; i++)
            {
                //Get Configured URL Value from Registry Key
                string url = hlp.GetRegistryEntry(hlp.ProductRegKeyAS, "Config", keyNames[i]);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    // A malformed or relative URL makes the Uri constructor throw. In the forward
                    // pass that exception reaches ProcessRemotingPorts and triggers rollback.
                    Uri originalUrl = new Uri(url);
                    // Uri.Port returns the scheme's default when no port is written, so a URL
                    // without an explicit port only matches if currentPort is 80 for http or 443
                    // for https.
                    int sourcePort = originalUrl.Port;
                    if (sourcePort ==  currentPort)
                    {
                        UriBuilder newUrl = new UriBuilder(originalUrl);
                        newUrl.Port = targetPort;

                        bool writeResult = hlp.WriteRegistryEntry(hlp.ProductRegKeyAS, "Config", keyNames[i], newUrl.ToString(),
                            RegistryValueKind.String);

                        if (writeResult)
                        {
                            Trace.WriteLine(String.Format("Remoting port switch from: {0} to {1} in registry {2}/{3}",
                                    sourcePort, targetPort, hlp.ProductRegKeyAS, "Config"), CATEGORY);
                        }
                        else
                        {
                            Trace.WriteLine(String.Format("Failed Remoting port switch from: {0} to {1} in registry {2}/{3}",
                                    sourcePort, targetPort, hlp.ProductRegKeyAS, "Config"), CATEGORY);
                        
                            //raise an exception so we can rollback changes
                            throw new Exception("Remoting Port Switch Registry task failed. Throwing exception to trigger rollback.");
                        }
                    }
                }
            }
            
        }

        private bool QuarStoreMoveUpgrade()
        {
            try
            {
                //Create new Quarantine Locations for both MSEC and ME - keep in mind these two could have different locations
                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_QuarStoreCreate);

                //determing if move is required - may not be possible since UI settings are for one application
                //but persistent stored paths are very different
                opt.MoveMSECQuarStore = !opt.MSECQuarStorePathLoad.Contains(opt.QuarStorePath.TrimEnd(new char[] {'\\'}));
                // A store counts as already in place when its loaded path contains the target root
                // with trailing backslashes trimmed, using a case-sensitive substring test. For
                // example, target "D:\Q\" becomes "D:\Q"; a loaded path under "D:\Q\" stays put,
                // while "C:\Old\Quarantine" moves.
                opt.MoveMEQuarStore = !opt.MEQuarStorePathLoad.Contains(opt.QuarStorePath.TrimEnd(new char[] { '\\' }));

                //BEGIN ME

                if (opt.MoveMEQuarStore)
                {
                    //Get ME current location
                    DirectoryInfo meQuarCurrentDir = new DirectoryInfo(opt.MEQuarStorePathLoad);
                    Trace.WriteLine(string.Format("Current ME Quarantine Store Location: {0}", opt.MEQuarStorePathLoad), CATEGORY);

                    //Create new quar store folder
                    string destinationMEQuarPath = Path.Combine(opt.QuarStorePath, hlp.ProductNameAS, "Quarantine");
                    // Same folder as the MEQuarStorePath property, so PersistQuarantineStore later
                    // records exactly where the files were copied.
                    DirectoryInfo destinationMEQuarDir = new DirectoryInfo(destinationMEQuarPath);
                    Trace.WriteLine(string.Format("New ME Quarantine Store Location: {0}", destinationMEQuarPath), CATEGORY);
                    if (!Directory.Exists(destinationMEQuarDir.FullName))
                    {
                        Directory.CreateDirectory(destinationMEQuarDir.FullName);
                    }

                    //Move folder to new location
                    foreach (string dirPath in Directory.GetDirectories(meQuarCurrentDir.FullName, "*",
                        SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(meQuarCurrentDir.FullName, destinationMEQuarDir.FullName));

                    // The folder tree is recreated first and then every file is copied with
                    // overwrite on. For example, "C:\Old\Quarantine\a\b.eml" goes to the same
                    // relative place under the destination. Nothing is deleted here; removal waits
                    // for cleanup after the new path is persisted.
                    foreach (string newPath in Directory.GetFiles(meQuarCurrentDir.FullName, "*.*",
                        SearchOption.AllDirectories))
                        File.Copy(newPath, newPath.Replace(meQuarCurrentDir.FullName, destinationMEQuarDir.FullName), true);

                }
                else
                {
                    Trace.WriteLine(string.Format("Current ME Quarantine Store Location does not need to be moved: {0}", opt.MEQuarStorePathLoad), CATEGORY);
                }
                //END ME

                //BEGIN MSEC
                if (opt.MoveMSECQuarStore)
                {
                    //Get MSEC current quar store location
                    DirectoryInfo msecQuarCurrentDir = new DirectoryInfo(opt.MSECQuarStorePathLoad);
                    Trace.WriteLine(string.Format("Current MSEC Quarantine Store Location: {0}", opt.MSECQuarStorePathLoad), CATEGORY);

                    //Create new quar store folder
                    string msecQuarStorePath = Path.Combine(opt.QuarStorePath, hlp.ProductNameESEC, "QuarStoreFB");
                    // Mirrors the ME block with the ESEC product name and "QuarStoreFB"; this path
                    // equals the MSECQuarStorePath property.
                    DirectoryInfo msecQuarDestinationDir = new DirectoryInfo(msecQuarStorePath);
                    Trace.WriteLine(string.Format("New MSEC Quarantine Store Location: {0}", msecQuarStorePath), CATEGORY);
                    if (!Directory.Exists(msecQuarDestinationDir.FullName))
                    {
                        Directory.CreateDirectory(msecQuarDestinationDir.FullName);
                    }

                    //Move folder to new location
                    foreach (string dirPath in Directory.GetDirectories(msecQuarCurrentDir.FullName, "*",
                        SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(msecQuarCurrentDir.FullName, msecQuarDestinationDir.FullName));

                    // Same copy as the ME block, with overwrite on, so existing files at the
                    // destination are replaced.
                    foreach (string newPath in Directory.GetFiles(msecQuarCurrentDir.FullName, "*.*",
                        SearchOption.AllDirectories))
                        File.Copy(newPath, newPath.Replace(msecQuarCurrentDir.FullName, msecQuarDestinationDir.FullName), true);

                }
                else
                {
                    Trace.WriteLine(string.Format("Current MSEC Quarantine Store Location does not need to be moved: {0}", opt.MSECQuarStorePathLoad), CATEGORY);
                }
                //END MSEC

                
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Quar Store Location QuarStoreLocMove() encountered exception: {0}", 
                    ex.Message), CATEGORY);
                // Any files copied before the exception remain at the destination. The move flags
                // set at the top are not reset, but QuarStoresMoved stays false, so they are never
                // persisted.
                return false;
            }
        }

        private bool QuarStoreMove()
        {
            try
            {
                //Create new Quarantine Locations for both MSEC and ME - keep in mind these two could have different locations
                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_QuarStoreCreate);
                
                //Get ME current location
                DirectoryInfo meQuarCurrentDir = new DirectoryInfo(opt.MEQuarStorePathLoad);
                //Get MSEC current quar store location
                DirectoryInfo msecQuarCurrentDir = new DirectoryInfo(opt.MSECQuarStorePathLoad);
                //Trace current quar store locations
                Trace.WriteLine(String.Format("Current ME Quarantine Store Location: {0}", opt.MEQuarStorePathLoad), CATEGORY);
                Trace.WriteLine(String.Format("Current MSEC Quarantine Store Location: {0}", opt.MSECQuarStorePathLoad), CATEGORY);

                //Create new quar store folder
                DirectoryInfo meQuarDestinationDir = new DirectoryInfo(MEQuarStorePath);
                DirectoryInfo msecQuarDestinationDir = new DirectoryInfo(MSECQuarStorePath);
                //Trace new quar store locations
                Trace.WriteLine(String.Format("New ME Quarantine Store Location: {0}", MEQuarStorePath), CATEGORY);
                Trace.WriteLine(String.Format("New MSEC Quarantine Store Location: {0}", MSECQuarStorePath), CATEGORY);

                //Create new quar store folder
                if (!Directory.Exists(meQuarDestinationDir.FullName))
                {
                    Directory.CreateDirectory(meQuarDestinationDir.FullName);
                }
                if (!Directory.Exists(msecQuarDestinationDir.FullName))
                {
                    Directory.CreateDirectory(msecQuarDestinationDir.FullName);
                }

                //Move folder to new locations
                foreach (string dirPath in Directory.GetDirectories(meQuarCurrentDir.FullName, "*", 
                    SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(meQuarCurrentDir.FullName, meQuarDestinationDir.FullName));
                foreach (string dirPath in Directory.GetDirectories(msecQuarCurrentDir.FullName, "*", 
                    SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(msecQuarCurrentDir.FullName, msecQuarDestinationDir.FullName));
                

                //Copy all the files and move the folders in the source dir
                foreach (string newPath in Directory.GetFiles(meQuarCurrentDir.FullName, "*.*", 
                    SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(meQuarCurrentDir.FullName, meQuarDestinationDir.FullName));
                // File.Copy without the overwrite argument throws if a destination file already
                // exists. One such file aborts the whole move and the method returns false.
                foreach (string newPath in Directory.GetFiles(msecQuarCurrentDir.FullName, "*.*", 
                    SearchOption.AllDirectories))
                    File.Copy(newPath, newPath.Replace(msecQuarCurrentDir.FullName, msecQuarDestinationDir.FullName));


                //determine if success
                opt.MoveMEQuarStore = true;
                // Both flags are set only after every copy succeeded, so PersistQuarantineStore
                // will write both new paths.
                opt.MoveMSECQuarStore = true;

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Quar Store Location QuarStoreLocMove() encountered exception: {0}", 
                    ex.Message), CATEGORY);
                return false;
            }
        }

        private bool QuarStoreRemoveSource()
        {
            try
            {
                this.OpProgress();
                this.OpMessage(MECSwitchBoard.Properties.Resources.RES_QuarStoreDelete);
                // current quar store location
                DirectoryInfo meQuarCurrentDir = new DirectoryInfo(opt.MEQuarStorePathLoad);
                DirectoryInfo msecQuarCurrentDir = new DirectoryInfo(opt.MSECQuarStorePathLoad);

                //remove files and directories
                if (opt.DeleteMeQuarStore)
                {
                    try
                    {
                        // Deletes every file in the tree first, then each top-level subfolder
                        // recursively; the root folder itself is kept. Each store has its own try,
                        // so a failure in the ME store does not stop the MSEC removal.
                        foreach (FileInfo file in meQuarCurrentDir.GetFiles("*", SearchOption.AllDirectories))
                        {
                            file.Delete();
                        }

                        foreach (DirectoryInfo dir in meQuarCurrentDir.GetDirectories())
                        {
                            dir.Delete(true);
                        }
                    }
                    catch (Exception exL1)
                    {
                        Trace.WriteLine(String.Format("Error: ME Quar Store source remove encountered exception: {0}",
                        exL1.Message), CATEGORY);
                    }
                }

                if (opt.DeleteMsecQuarStore)
                {
                    try
                    {
                        foreach (FileInfo file in msecQuarCurrentDir.GetFiles("*", SearchOption.AllDirectories))
                        {
                            file.Delete();
                        }

                        foreach (DirectoryInfo dir in msecQuarCurrentDir.GetDirectories())
                        {
                            dir.Delete(true);
                        }
                    }
                    catch (Exception exL1)
                    {
                        Trace.WriteLine(String.Format("Error: MSEC Quar Store source remove encountered exception: {0}",
                        exL1.Message), CATEGORY);
                    }
                }

                // Returns true even if the inner deletes failed, since those failures are only
                // traced.
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Quar Store Location QuarStoreLocMoveConfigSave() encountered exception: {0}", 
                    ex.Message), CATEGORY);
                return false;
            }
        }

        private void UIModeConfig()
        {
            try
            {
                //used to determine if the configuration was successfull
                bool confStatus = false;
                this.OpProgress();
                // Only IISMODE and LOCALMode change anything; any other value is traced as a
                // warning and nothing is configured.
                if ( opt.UIMode == MECuiModes.IISMODE )
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_EnableUiModeIIS);
                    Trace.WriteLine("*** OPERATION: Enabling IIS UI mode ***", CATEGORY);
                    //do the actual config
                    if (this.UIModeConfigIIS())
                        confStatus = true;
                    else
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_Err);
                        this.ManageError(opMessage);
                        confStatus = false;
                    }
                }
                else if (opt.UIMode == MECuiModes.LOCALMode)
                {
                    this.OpMessage(MECSwitchBoard.Properties.Resources.RES_EnableUiModeLocal);
                    Trace.WriteLine("*** OPERATION: Enabling Local UI mode ***", CATEGORY);
                    //do the actual config
                    if (this.UIModeConfigLocal())
                        confStatus = true;
                    else
                    {
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_UIModeLocal_Err);
                        this.ManageError(opMessage);
                        confStatus = false;
                    }
                }
                else
                {
                    Trace.WriteLine("*** OPERATION: Enabling Local UI mode ***", CATEGORY);
                    Trace.WriteLine("Warning: MEC UI mode was set to NONE", CATEGORY);
                    confStatus = false;
                }
                 

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(opMessage);
            }
        }

        /// <summary>
        /// Deletes the loaded IIS virtual directory, enables the local host plugin in
        /// asettings.xml, and swaps web.config files if the mode changed. It then points the
        /// shortcut at the local host and warns the user.
        /// </summary>
        private bool UIModeConfigLocal()
        {
            string errMessage = string.Empty;
            bool result = false;
                
            this.OpProgress();

            //Delete IIS Virtual Directory
            if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad, out errMessage ))
            {
                // A failed delete is only traced. The result is overwritten by later steps, so it
                // does not change the return value when those steps succeed.
                result = true;
            }
            else
            {
                Trace.WriteLine("Error: " + errMessage, CATEGORY);
                result = false;
            }
            this.OpProgress();

            //Write Cassini Switches in Asettings.xml File
            if (this.SwitchCassiniHost(hlp.ProductFolderAttendant, true))
            {
                result = true;
            }
            else
            {
                Trace.WriteLine(String.Format("Error: Error whilst modifying {0}",
                    Path.Combine(hlp.ProductFolder,@"Data\asettings.xml")), CATEGORY);
                return false;
            }
            this.OpProgress();

            //Write Default.config Files
            //This check has been added due to if the mode was originally set to Cassini, but the UI Mode was set to IIS. 
            //Once the mode is reverted back to Cassini again, it will then want to rename the file again. If files
            //already been renamed, i.e Web.config does not exist only Web.config.iis, this method will fail. 
            if (uiSettings.SettingsChangedUIMode())
            {
                if (this.SwitchConfigfiles(hlp.ProductFolder, opt.UIMode ))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst Switch Configuration files.", CATEGORY);
                    return false;
                }
            }
            
            //Write Url Shortcut File
            UriBuilder b = new UriBuilder();
            b.Path = Path.Combine(hlp.ProductFolder, @"WwwLauncher\MEC.Cassini.Launcher.exe");
            b.Scheme = @"file";
            // false selects HostId 1 in the shortcut file, the value used for the local host.
            this.ModifyShortcut(hlp.ProductFolder, false);
            
            // Shown whenever the method gets this far. The result is true at this point, because
            // the plugin switch above either set it or returned false.
            this.DisplayMsgBox(MECSwitchBoard.Properties.Resources.MSG_UIModeLocal_Warn, MessageBoxIcon.Warning);

            return result;
        }

        /// <summary>
        /// Recreates three virtual directories when the virtual directory or the mode changed: the
        /// main one on WwwConf, plus name + "_smtpWebHook" and name + "_Services" on wwwservices.
        /// For example, "Cfg" gives "Cfg", "Cfg_smtpWebHook" and "Cfg_Services". Deletes use the
        /// loaded site and name, creates use the new ones.
        /// </summary>
        private bool UIModeConfigIIS()
        {
            string errMessage = string.Empty;
            bool result = false;

            this.OpProgress();

            //Only do this if Web Site settings were changes or if coming from Local mode.In the later
            //case, the Local mode virtl dir would have been deleted
            if (uiSettings.SettingsChangedVirtualDir() || uiSettings.SettingsChangedUIMode())
            {
                //Delete IIS Virtual Directory
                Trace.WriteLine(String.Format("Deleting Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                    uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad), CATEGORY);
                // Delete failures are tolerated because the old directory may already be gone, for
                // example after local mode removed it. Create failures, by contrast, end the
                // method with false.
                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.VirtualDirLoad, out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current Virtual Directory: " + errMessage, CATEGORY);
                    result = false;
                }


                //insert new Virtual directory - Worker Logic
                //Call IIS Virtual Directory Object to create IIS Virtual Directory
                Trace.WriteLine(String.Format("Creating Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                    uiSettings.WebSiteNum, uiSettings.VirtualDir, Path.Combine(hlp.ProductFolder, @"WwwConf")), CATEGORY);
                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, uiSettings.VirtualDir,
                    Path.Combine(hlp.ProductFolder, @"WwwConf"), out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new Virtual Directory: " + errMessage, CATEGORY);
                    return false;
                }

                //Delete IIS Virtual Directory
                String virDirSmtpWebHook = uiSettings.VirtualDirLoad + "_smtpWebHook";
                // The old suffixed names come from VirtualDirLoad, so a renamed directory's old
                // companions are removed, not the new names.
                Trace.WriteLine(String.Format("Deleting Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                    uiSettings.WebSiteNumLoad, virDirSmtpWebHook), CATEGORY);
                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, virDirSmtpWebHook, out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current Virtual Directory: " + errMessage, CATEGORY);
                    result = false;
                }


                //insert new Virtual directory - Worker Logic
                //Call IIS Virtual Directory Object to create IIS Virtual Directory
                String virDirNewSmtpWebHook = uiSettings.VirtualDir + "_smtpWebHook";
                Trace.WriteLine(String.Format("Creating Services Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                    uiSettings.WebSiteNum, virDirNewSmtpWebHook, Path.Combine(hlp.ProductFolder, @"wwwservices")), CATEGORY);
                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, virDirNewSmtpWebHook,
                    Path.Combine(hlp.ProductFolder, @"wwwservices"), out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new Services Virtual Directory: " + errMessage, CATEGORY);
                    return false;
                }


                //Delete IIS Virtual Directory
                String virDirSrvcs = uiSettings.VirtualDirLoad + "_Services";
                Trace.WriteLine(String.Format("Deleting Configuartion Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                    uiSettings.WebSiteNumLoad, virDirSrvcs), CATEGORY);
                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, virDirSrvcs, out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current Virtual Directory: " + errMessage, CATEGORY);
                    result = false;
                }


                //insert new Virtual directory - Worker Logic
                //Call IIS Virtual Directory Object to create IIS Virtual Directory
                String virDirNewSrvcs = uiSettings.VirtualDir + "_Services";
                Trace.WriteLine(String.Format("Creating Services Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                    uiSettings.WebSiteNum, virDirNewSrvcs, Path.Combine(hlp.ProductFolder, @"wwwservices")), CATEGORY);
                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, virDirNewSrvcs, 
                    Path.Combine(hlp.ProductFolder, @"wwwservices"), out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new Services Virtual Directory: " + errMessage, CATEGORY);
                    return false;
                }
            }


            // Only do this if Web Site settings were changes or if coming from Local mode.In the later
            //case, the Local mode virtl dir would have been deleted
            if (uiSettings.SettingsChangedVirtualDir() || uiSettings.SettingsChangedRSSVirtualDir())
            {
                //Remove Rss Virtual Directory
                Trace.WriteLine(String.Format("Deleting RSS Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}]",
                    uiSettings.WebSiteNumLoad, uiSettings.RssVirtualDirLoad), CATEGORY);
                // The RSS directory is recreated when the main or RSS directory changed,
                // physically on WwwRss under the ESEC folder. A failed create here is only traced
                // and does not end the method.
                if (iisVirDir.DeleteVirtualDirectory(uiSettings.WebSiteNumLoad, uiSettings.RssVirtualDirLoad, out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst deleting the current RSS Virtual Directory: " + errMessage, CATEGORY);
                    result = false;
                }


                //insert new Virtual directory - Worker Logic
                //Call IIS Virtual Directory Object to create IIS Virtual Directory
                Trace.WriteLine(String.Format("Creating RSS Virtual Directory with WebSiteNum: [{0}] - VirtualDirectory [{1}] - Physical Path [{2}]",
                    uiSettings.WebSiteNum, uiSettings.RssVirtualDir, Path.Combine(hlp.ProductFolderESEC, @"WwwRss")), CATEGORY);
                if (iisVirDir.CreateVirtualDirectory(uiSettings.WebSiteNum, uiSettings.RssVirtualDir, 
                    Path.Combine(hlp.ProductFolderESEC, @"WwwRss"), out errMessage))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst creating the new RSS Virtual Directory: " + errMessage, CATEGORY);
                }
            }
            

            //Modify the Entries in the Registry
            if (UIModeConfigRegistrySettings())
            {
                result = true;
            }
            else
            {
                Trace.WriteLine("Error: Error whilst Updating the Registry Keys.", CATEGORY);
                result = false;
            }

            //Modify the Cassini Host Entry</Plugin/Enabled= "false"
            //This should only be done if switching from local mode. The entry is written by the installer
            //so cannot happen that the IIS mode is selected and it wasn't written.
            if (this.SwitchCassiniHost(hlp.ProductFolderAttendant, false))
            {
                result = true;
            }
            else
            {
                Trace.WriteLine(String.Format("Error: Error whilst modifying {0}",
                    Path.Combine(hlp.ProductFolder, @"Data\asettings.xml")), CATEGORY);
                return false;
            }

            this.OpProgress();

            //Write Default.config Files
            //This check has been added due to if the mode was originally set to Cassini, but the UI Mode was set to IIS. 
            //Once the mode is reverted back to Cassini again - it will then want to rename the file again. If files
            //already been renamed, i.e Web.config does not exist only Web.config.iis, this method will fail. 
            if (uiSettings.SettingsChangedUIMode())
            {
                // The swap runs only when the mode changed, because renaming a second time would
                // find the files already moved.
                if (this.SwitchConfigfiles(hlp.ProductFolder, opt.UIMode))
                {
                    result = true;
                }
                else
                {
                    Trace.WriteLine("Error: Error whilst Switch Configuration files.", CATEGORY);
                    return false;
                }
            }

            //Write Url Shortcut File
            this.ModifyShortcut(hlp.ProductFolder, true);

            // The warning appears only when the virtual directory changed. The method returns true
            // whenever it reaches the end, since the plugin switch set the result and the swap
            // either kept it or returned early.
            if (uiSettings.SettingsChangedVirtualDir())
                DisplayMsgBox(MECSwitchBoard.Properties.Resources.MSG_PublicUrl_Wrn, MessageBoxIcon.Warning);

            //end result
            return result;
        }

        /// <summary>
        /// Writes nine values: five under the ESEC key root and four under the product key's
        /// "Setup" subkey. WebSiteNum is stored as a DWORD in one place and as a string
        /// (IISWebSiteId) in the other. Each write's own result is ignored, so only an exception
        /// makes this return false.
        /// </summary>
        private bool UIModeConfigRegistrySettings()
        {
            try
            {
                //This part should have minimal impact on switch off UIMode
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "VirtualDir", 
                    uiSettings.VirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "RssVirtualDir", 
                    uiSettings.RssVirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebAddress",
                    uiSettings.WebAddress, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "RssWebAddress",
                    uiSettings.RssWebAddress, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebSiteNum", uiSettings.WebSiteNum,
                    RegistryValueKind.DWord);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, @"Setup", "ConfigVirtualDir",
                    uiSettings.VirtualDir, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, @"Setup", "IISWebSiteId",
                    uiSettings.WebSiteNum.ToString(), RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, @"Setup", "IISWebSiteUrl",
                    uiSettings.WebAddressRoot, RegistryValueKind.String);
                hlp.WriteRegistryEntry(hlp.ProductRegKey, @"Setup", "RssVirtualDir",
                    uiSettings.RssVirtualDir, RegistryValueKind.String);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Error whilst writing to registry: {0}", ex.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Switches the Cassini host flag to either on or off (true/false).
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pEnabled">true to switch Cassini on, false to switch it off</param>
        /// <returns></returns>
        private bool SwitchCassiniHost(string path, bool pEnabled)
        {
            // Loads Data\asettings.xml from the given folder and sets Enabled to "true" or "false"
            // on every PlugIn element whose first child's text contains "MEC.Cassini.Host.dll".
            // The reader's XmlResolver is null, so external resources such as DTDs are not fetched
            // while loading.
            XmlTextReader r = null;
            try
            {
                this.OpProgress();
                XmlDocument ourXmlDocument = new XmlDocument();
                r = new XmlTextReader(Path.Combine(path, @"Data\asettings.xml"));
                r.XmlResolver = null;
                ourXmlDocument.Load(r);

                XmlNodeList plugins = ourXmlDocument.SelectNodes(@"//PlugIn");
                foreach (XmlElement plugin in plugins)
                {
                    if (plugin.HasChildNodes)
                    {
                        // bool.ToString gives "True" or "False", so the text is lowered to "true"
                        // or "false" before it is written.
                        if (plugin.FirstChild.InnerText.Contains(@"MEC.Cassini.Host.dll"))
                        {
                            plugin.SetAttribute(@"Enabled", pEnabled.ToString().ToLower());
                        }
                    }
                }
                // The reader still holds the file open, so it must be closed before Save writes
                // back to the same path.
                r.Close();
                ourXmlDocument.Save(Path.Combine(path, @"Data\asettings.xml"));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Error whilst modifying ASettings.xml: {0}",ex.Message), CATEGORY);
                // The catch closes the reader as well, so a failed load or save does not leave the
                // file locked.
                if (r != null)
                    r.Close();
                return false;
            }
        }

        /// <summary>
        /// The ME Update/Settings application will offer the ability to "switch" the GUI between IIS mode and local Cassini mode
        /// this is done by renaming:
        /// WwwConf\web.config -> web.config.iis (to be used upon request for IIS mode)
        /// WwwConf\web.config.cassini -> web.config(when resuming in Local web server mode)
        /// 
        /// The converse applies as well.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="convertToUiMode"></param>
        /// <returns></returns>
        private bool SwitchConfigfiles(string path, MECuiModes convertToUiMode)
        {
            try
            {
                // Works as a rename triangle. Going to local mode: any existing web.config.iis is
                // deleted, web.config becomes web.config.iis, then web.config.cassini becomes
                // web.config. The delete comes first because File.Move throws if the destination
                // already exists.
                if (convertToUiMode == MECuiModes.LOCALMode)
                {
                    //First, check if cassini source and delete
                    if (File.Exists(Path.Combine(path, @"WwwConf\web.config.iis")))
                        File.Delete(Path.Combine(path, @"WwwConf\web.config.iis"));
                   
                    File.Move(Path.Combine(path, @"WwwConf\web.config"),
                        Path.Combine(path, @"WwwConf\web.config.iis"));

                    File.Move(Path.Combine(path, @"WwwConf\web.config.cassini"),
                       Path.Combine(path, @"WwwConf\web.config"));
                }
                else if (convertToUiMode == MECuiModes.IISMODE)
                {
                    //First, check if iis source and delete
                    if (File.Exists(Path.Combine(path, @"WwwConf\web.config.cassini")))
                        File.Delete(Path.Combine(path, @"WwwConf\web.config.cassini"));
                   
                    // The reverse triangle for IIS mode. If the second move throws, the first
                    // rename is not undone and the method returns false.
                    File.Move(Path.Combine(path, @"WwwConf\web.config"),
                        Path.Combine(path, @"WwwConf\web.config.cassini"));

                    File.Move(Path.Combine(path, @"WwwConf\web.config.iis"),
                       Path.Combine(path, @"WwwConf\web.config"));
                }

                return true;
            }
            catch (Exception ex)
            {
                //if we fail let's just return false and leave it like that (wont be switching from cassini to iis for no 
                //reason - Attendant must be backed w function etc
                Trace.WriteLine(String.Format("Error: Error whilst Switching Configuration files: {0}", ex.Message), CATEGORY);
                return false;
            }
           
        }

        /// <summary>
        /// Sets UIMODE in the general rule of the configuration database: 0 for IIS and 1 for
        /// local, as passed by LaunchDeferredWork. The rule and the service are released on both
        /// the success and the failure path.
        /// </summary>
        private bool SetUIMode(int uimode)
        {
            string wResult = string.Empty;
            this.OpProgress();
            this.OpMessage(MECSwitchBoard.Properties.Resources.RES_UIMode_Config);
            ConfigurationService configService = null;
            IRule rule = null;
            try
            {
                configService = hlp.GetAntiMalwareConfigSrv();
                rule = configService.Read("Rule://general/<General>");
                rule.SetValue("UIMODE", uimode);
                configService.Write(rule, false);
                //close the rule
                rule.Close();
                //clean up
                configService.UnInit();
                configService = null;

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Error whilst Setting UIMode in Configuration Database {0}", ex.Message), CATEGORY);
                if (rule != null)
                    rule.Close();
                if (configService != null)
                    configService.UnInit();
                return false;
            }
        }

        /// <summary>
        /// Rewrites the file MEC.ConfigurationShortcut.xml that relates on the host the Switchboard is installed on
        /// The first read/write of this file will determine through the use of ShortcutSettings class whether the 
        /// url points to a local deplyoment of the Configuration UI or an IIS deployment
        /// </summary>
        /// <param name="productPath"></param>
        /// <param name="isIIS"></param>
        private void  ModifyShortcut(string productPath, bool isIIS)
        {
            try
            {
                // modify shortcut xml file:
                ShortcutSettings shortcutSettings = new ShortcutSettings();
                // 0 marks the shortcut for IIS and 1 for the local host. Every other
                // ShortcutSettings property keeps the default of a new instance.
                if (isIIS)
                    shortcutSettings.HostId = 0;
                else
                    shortcutSettings.HostId = 1;

                string shortcutSettingsPath = Path.Combine(productPath, @"MEC.ConfigurationShortcut.xml");

                Trace.WriteLine(String.Format("URL Shortcut Update: ShortCutSettingsPath: {0}", shortcutSettingsPath), CATEGORY);
                Trace.WriteLine(String.Format("URL Shortcut Update: shortcutSettings.HostId {0}", shortcutSettings.HostId), CATEGORY);

                // StreamWriter creates or truncates the file, so the whole file is replaced by the
                // serialized settings. A failure is only traced, with the full exception text.
                using (TextWriter writer = new StreamWriter(shortcutSettingsPath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShortcutSettings));
                    serializer.Serialize(writer, shortcutSettings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ModifyShortcut - " + ex, CATEGORY);
            }
        }
        #endregion

        #region Services Logic

        /// <summary>
        /// Loops through a collection of service names stopping them.
        /// </summary>
        private void StopServices()
        {
            if (this.controlServices != null)
                if (this.controlServices.Count > 0)
                {
                    try
                    {
                        // Services are handled in list order, and one that fails to stop only adds
                        // a warning. Progress rises before each service and again inside
                        // StopService on success; for example, three services that all stop add 6.
                        for (int i = 0; i < this.controlServices.Count; i++)
                        {
                            this.OpProgress();
                            string sServiceName = controlServices[i];
                            if (!StopService(sServiceName))
                                Trace.WriteLine(string.Format("Warning: Could not stop service: {0}",
                                        sServiceName), CATEGORY);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                        this.ManageError(opMessage);
                    }
                }
        }

        /// <summary>
        /// Loops through a collection of service names starting them.
        /// </summary>
        private void StartServices()
        {
            if (this.controlServices != null)
                if (this.controlServices.Count > 0)
                {
                    try
                    {
                        // Starts in the same order as they were stopped, not in reverse. A service
                        // that fails to start only adds a warning and the loop continues.
                        for (int i = 0; i < this.controlServices.Count; i++)
                        {
                            this.OpProgress();
                            string sServiceName = controlServices[i];
                            if (!StartService(sServiceName))
                                Trace.WriteLine(String.Format("Warning: Counld not start service: {0}",
                                    sServiceName), CATEGORY);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike StopServices, this catch shows no dialog; it only sets the
                        // internal error status.
                        Trace.WriteLine(String.Format("Error: {0}", ex.Message), CATEGORY);
                        this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                    }
                }
        }

        /// <summary>
        /// Stops a service and reports the progress of the operation.
        /// False returned if the service is not stopped or an exception is encountered.
        /// </summary>
        /// <param name="sServiceName"></param>
        /// <returns></returns>
        private bool StopService(string sServiceName)
        {
            try
            {
                // The display name is used only for the status and error texts; the service itself
                // is addressed by the name from the list.
                string serviceName = this.svc.GetServiceDisplayName(sServiceName);
                this.OpMessage(string.Format(MECSwitchBoard.Properties.Resources.RES_StopSvc, serviceName));
                if (!this.svc.StopService(sServiceName))
                {
                    // Shows the dialog here, so StopServices only adds a trace warning for the
                    // same failure.
                    this.OpMessage(string.Format(MECSwitchBoard.Properties.Resources.MSG_CannotStopSvc, serviceName));
                    this.ManageError(this.opMessage);
                    return false;
                }
                else
                {
                    this.OpProgress();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                // This catch shows no dialog, while the matching catch in StartService does.
                return false;
            }
        }

        /// <summary>
        /// Starts a service, and writes a single log of the events of this operation.
        /// False returned if service is not started and if exception occurs.
        /// </summary>
        /// <param name="sServiceName"></param>
        /// <returns></returns>
        private bool StartService(string sServiceName)
        {
            try
            {
                string serviceName = this.svc.GetServiceDisplayName(sServiceName);
                this.OpMessage(string.Format(MECSwitchBoard.Properties.Resources.RES_StartSvc, serviceName));
                if (!this.svc.StartService(sServiceName))
                {
                    this.OpMessage(string.Format(MECSwitchBoard.Properties.Resources.MSG_CannotStartSvc, serviceName));
                    this.ManageError(this.opMessage);
                    return false;
                }
                else
                {
                    this.OpProgress();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.Message, CATEGORY);
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_InternalError);
                this.ManageError(this.opMessage);
                return false;
            }
        }

        #endregion

        #region Error Message methods
        /// <summary>
        /// Hides the status display, shows a modal error dialog owned by the form, and restores the
        /// status display when the dialog returns OK. It always ends by setting the recover text,
        /// which overwrites opMessage.
        /// </summary>
        private void ManageError (string msg)
        {
            this.caller.HideStatus();

            DialogResult result = LANDETRO.Common.Win.Localization.MessageBox.Show(this.caller, msg, this.msgWinCaption, 
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            if (result == DialogResult.OK)
            {
                this.caller.ShowStatus();
            }

            this.OpMessage(MECSwitchBoard.Properties.Resources.RES_Recover);
        }

        private void DisplayMsgBox(string msg, MessageBoxIcon icon)
        {
            // Unlike ManageError, this leaves the status display and opMessage untouched.
            LANDETRO.Common.Win.Localization.MessageBox.Show(this.caller, msg, this.msgWinCaption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Rreads the field values and checks if they are as required by MEC specifications
        /// </summary>
        /// <returns></returns>
        public bool CheckValues()
        {
            Trace.WriteLine("Checking values...", CATEGORY);
            try
            {
                // Checks run in a fixed order, and the first failing check returns false after
                // showing its own dialog. An exception returns false with only a trace, no dialog.
                if (opt.RemotingPortsChanged())
                    if (!RemotingPortEval()) return false;

                //If Remoting Port Switch semantically wrong or encountered other errors we
                //skip evaluation of other settings - work will be skipped as well in the batch work then
                if (!caller.RemotingPortSwitchMode)
                {
                    // The IIS checks run only when UI settings changed and IIS mode is selected;
                    // local mode needs no input checks here.
                    if (uiSettings.SettingsChanged() && uiSettings.IISUIMode)
                        if (!UIModeEvalIIS()) return false;

                    if (opt.QuarStorePathLoadChanged() || opt.IsUpgradeFromMSEC_ME)
                    {
                        // The size check runs only if the location check passed, since it measures
                        // free space on the same drive.
                        if (!QuarStoreLocationEval()) return false;
                        if (!QuarStoreSizeEval()) return false;
                    }

                    if (opt.QuarStorePublicUrlChanged())
                        if (!QuarStorePublicUrlEval()) return false;

                    // The && short-circuits, so the directory fields are checked only when their
                    // settings changed.
                    if (remoteDir.SettingsChanged() && !RemoteDirEval()) return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: Failure while checking values {0}", ex.Message), CATEGORY);
                return false;
            }

            Trace.WriteLine("Checking values finished.", CATEGORY);
            return true;
        }

        private bool UIModeEvalIIS()
        {
            Trace.WriteLine("Checking values for UI IIS Mode...", CATEGORY);

            //virtual directory format testing
            string pattern = @"^[a-zA-Z0-9_]+$";
            // Names may contain only ASCII letters, digits and underscores, with at least one
            // character. For example, "Mail_Cfg" passes while "mail-cfg" or an empty name fails. A
            // null name makes IsMatch throw, which CheckValues turns into false.
            bool isVirDirInvalid = !(Regex.IsMatch(uiSettings.VirtualDir, pattern));
            bool isRssVirDirInvalid = !(Regex.IsMatch(uiSettings.RssVirtualDir, pattern));
            if ((isVirDirInvalid) || (isRssVirDirInvalid))
            {
                ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_InvalidChars_Err);
                return false;
            }

            // Compared without regard to letter case, so "Conf" and "CONF" are rejected as the
            // same name.
            if (string.Equals(uiSettings.VirtualDir.ToLowerInvariant(), uiSettings.RssVirtualDir.ToLowerInvariant()))
            {
                ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_VDSame_Err);
                return false;
            }

            //only do this if HostName checks have passed
            if (uiSettings.SettingsChangedVirtualDir() && !uiSettings.HostNameCheckFail &&
                iisVirDir.VirtualDirExists(uiSettings.WebSiteNum, uiSettings.VirtualDir))
            {
                // Existence is checked only for a changed directory and only when the host name
                // check did not fail. The message includes the directory name and the web address.
                this.ManageError(String.Format(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_VDExists_Err,
                    uiSettings.VirtualDir, uiSettings.WebAddress));
                return false;
            }

            //only do this if RSS settings changed
            if (uiSettings.SettingsChangedRSSVirtualDir() && 
                iisVirDir.VirtualDirExists(uiSettings.WebSiteNum, uiSettings.RssVirtualDir))
            {
                this.ManageError(String.Format(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_VDExists_Err,
                    uiSettings.RssVirtualDir, uiSettings.RssWebAddress));
                return false;
            }

            // An address can be well-formed and still have the wrong scheme; for example, an ftp
            // address passes this test but is rejected by the scheme test below with the same
            // message.
            if (!Uri.IsWellFormedUriString(uiSettings.WebAddress, UriKind.Absolute))
            {
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_AddrFormat_Err);
                return false;
            }

            if (!Uri.IsWellFormedUriString(uiSettings.RssWebAddress, UriKind.Absolute))
            {
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_RssAddrFormat_Err);
                return false;
            }

            Uri webAddress = null;
            if (!Uri.TryCreate(uiSettings.WebAddress, UriKind.Absolute, out webAddress) ||
                (webAddress.Scheme != Uri.UriSchemeHttp && webAddress.Scheme != Uri.UriSchemeHttps))
            {
                // Accepts only http and https schemes; the RSS address below gets the same test
                // with its own message.
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_AddrFormat_Err);
                return false;
            }

            webAddress = null;
            if (!Uri.TryCreate(uiSettings.RssWebAddress, UriKind.Absolute, out webAddress) ||
                (webAddress.Scheme != Uri.UriSchemeHttp && webAddress.Scheme != Uri.UriSchemeHttps))
            {
                this.ManageError(MECSwitchBoard.Properties.Resources.MSG_UIModeIIS_RssAddrFormat_Err);
                return false;
            }

            return true;
        }

        private bool RemotingPortEval()
        {
            Trace.WriteLine("Checking values for Remoting Ports Switch...", CATEGORY);

            //first step - check ranges
            for (int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                //check range
                if (opt.RemotingPorts[i] < 1025 || opt.RemotingPorts[i] > 65535)
                {
                    // Valid ports are 1025 to 65535 inclusive. For example, 1024 is rejected and
                    // 1025 is accepted.
                    this.ManageError(MECSwitchBoard.Properties.Resources.MSG_RPort_Range_Err);
                    return false;
                }
            }

            //second step - check for duplicates
            for (int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                // Compares every pair of ports. For example, [8003, 8021, 8003] fails when index 0
                // meets index 2.
                int checkedPort = opt.RemotingPorts[i];
                for (int j = 0; j < opt.RemotingPorts.Count; j++)
                {
                    if (i!=j )
                    {
                        //compare to all the rest of the ports
                        if (checkedPort == opt.RemotingPorts[j])
                        {
                            this.ManageError(MECSwitchBoard.Properties.Resources.MSG_RPort_Duplicate_Err);
                            return false;
                        }
                    }
                }
            }

            //third step - check availability
            for (int i = 0; i < opt.RemotingPorts.Count; i++)
            {
                // Availability is tested only for ports that changed, since an unchanged port is
                // still held by the running services.
                if (opt.RemotingPorts[i] != opt.RemotingPortsLoad[i])
                {
                    RemotingPort remotingPort = new RemotingPort();
                    // If Available returns any number other than the one requested, the requested
                    // port is treated as taken. The error shows the requested port first and the
                    // returned one second; for example, requesting 8030 and getting 8031 fails.
                    int freePort = remotingPort.Available(opt.RemotingPorts[i]);
                    if (freePort != opt.RemotingPorts[i])
                    {
                        this.ManageError(String.Format(MECSwitchBoard.Properties.Resources.MSG_RPort_Avail_Err,
                            opt.RemotingPorts[i], freePort));
                        return false;
                    }
                }
            }
            return true;
        }

        private bool QuarStoreLocationEval()
        {
            Trace.WriteLine("Checking values for Quarantine Store Location Switch...", CATEGORY);
            //get root drive
            string dRoot = Path.GetPathRoot(opt.QuarStorePath);
            Trace.WriteLine("Root path is: " + dRoot, CATEGORY);
            //check if local drive
            try
            {
                // The root of "D:\Q" is "D:\". Any drive that is not fixed, such as a network or
                // removable drive, is rejected. A UNC root makes the DriveInfo constructor throw,
                // and the bare catch below returns false with no dialog.
                DriveInfo info = new DriveInfo(dRoot);
                Trace.WriteLine("Drive info retrieved.", CATEGORY);
                if (info.DriveType != DriveType.Fixed)
                {
                    Trace.WriteLine("1: " + MECSwitchBoard.Properties.Resources.MSG_QuarStoreLoc_Drive_Err);
                    this.ManageError(MECSwitchBoard.Properties.Resources.MSG_QuarStoreLoc_Drive_Err);
                    return false;
                }

                //check if path exsits
                if (!Directory.Exists(opt.QuarStorePath))
                {
                    // The target folder must already exist; this check does not create it.
                    Trace.WriteLine("2: " + MECSwitchBoard.Properties.Resources.MSG_QuarStoreLoc_Path_Err);
                    this.ManageError(MECSwitchBoard.Properties.Resources.MSG_QuarStoreLoc_Path_Err);
                    return false;
                }

                //check that root drive is not chosen
                if (opt.QuarStorePath.Equals(Directory.GetDirectoryRoot(opt.QuarStorePath), 
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    // Reached when the path equals its own root ignoring case, for example "d:\"
                    // against "D:\", so a store cannot sit directly on a drive root.
                    Trace.WriteLine("3: " + MECSwitchBoard.Properties.Resources.MSG_QuarStoreLocFolder_Path_Err);
                    this.ManageError(MECSwitchBoard.Properties.Resources.MSG_QuarStoreLocFolder_Path_Err);
                    return false;
                }
            }
            catch
            {
                // Any exception in these checks returns false without a dialog or trace.
                return false;
            }
            //NOTE - Check if user has access permissions only when doing changes, no point now
            Trace.WriteLine("Location Evaluation Done", CATEGORY);
            return true;
        }

        private bool QuarStoreSizeEval()
        {
            Trace.WriteLine("Checking values for Quarantine Store Size...", CATEGORY);
            //get free space for drive for move location
            string rootPath = Path.GetPathRoot(opt.QuarStorePath);
            // Stores the drive's free space in Options, so MEQuarStoreSizeEval can reuse it
            // without asking the drive again.
            opt.QuarStoreFreeSpace = hlp.GetDriveFreeSpace(rootPath);

            //First stage - check free space for new location
            if ((opt.QuarStoreFreeSpace * 1024) > opt.QuarStoreSize)
            {
                //The actual check will be done during the move operation - are there really files to move    
                return true;
            }
            else
            {
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_QuarStoreSize_Err);
                this.ManageError(opMessage);
                return false;
            }
        }

        private bool MEQuarStoreSizeEval()
        {
            Trace.WriteLine("Checking values for Quarantine Store Size...", CATEGORY);
            //check the free space already retrieved for the new location
            if ((opt.QuarStoreFreeSpace * 1024) > opt.QuarStoreSize)
            {
                return true;
            }
            else
            {
                this.OpMessage(MECSwitchBoard.Properties.Resources.MSG_QuarStoreSize_Err);
                this.ManageError(opMessage);
                return false;
            }
        }

        private bool QuarStorePublicUrlEval()
        {
            Trace.WriteLine("Checking values for Quarantine Public URL...", CATEGORY);
            Uri webAddress = null;
            // Accepts an absolute http or https address. An empty value, a relative path or any
            // other scheme fails and shows the URL error.
            if (Uri.TryCreate(opt.QuarStorePublicUrl, UriKind.Absolute, out webAddress) &&
                webAddress.Scheme == Uri.UriSchemeHttp)
            {
                return true;
            }
            else
            {
                if (Uri.TryCreate(opt.QuarStorePublicUrl, UriKind.Absolute, out webAddress) &&
                    webAddress.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
                else
                {
                    this.ManageError(MECSwitchBoard.Properties.Resources.MSG_QuarStorePublicUrl_Err);
                    return false;
                }
            }
        }
        private bool RemoteDirEval()
        {
            // The cast gives null for any other directory type, and in that case the extra WcfPort
            // range check below is skipped.
            LandetroDirectory landetroDir = this.remoteDir as LandetroDirectory;
            // Validation checks the new settings' IsLocalAD. LaunchDeferredWork decides whether to
            // save by the loaded settings' IsLocalAD, so the two can differ.
            if (!this.remoteDir.ADSettings.IsLocalAD)
            {
                // Both ports must be in 1..65535; for example, 0 or 65536 fails. Port checks come
                // first, then the server name, then the credentials.
                if (this.remoteDir.ADSettings.RemoteAD.Port < 1 || 
                    this.remoteDir.ADSettings.RemoteAD.Port > 65535 ||
                    (landetroDir != null && (landetroDir.WcfPort < 1 || landetroDir.WcfPort > 65535)))
                {
                    this.ManageError(Properties.Resources.MSG_RemoteDir_PortRange_Err);
                return false;
                }

                //check if entries are filled in
                if (string.IsNullOrWhiteSpace(this.remoteDir.ADSettings.RemoteAD.Server))
                {
                    this.ManageError(Properties.Resources.MSG_RemoteDir_Server_Err);
                    return false;
                }

                // A blank user name or a blank password fails on its own; both must be filled in.
                if (string.IsNullOrWhiteSpace(this.remoteDir.ADSettings.RemoteAD.Username) ||
                    string.IsNullOrWhiteSpace(this.remoteDir.ADSettings.RemoteAD.Password))
                {
                    this.ManageError(Properties.Resources.MSG_RemoteDir_Credentials_Err);
                    return false;
                }

                //the process will test the server connection when in saving stage
                //finally return OK
            }

            return true;
        }
        #endregion

        private void OpMessage (string value)
        {
            // Sends the current progress count together with the text, because OpProgress alone
            // never notifies the form.
            this.opMessage = value;
            this.caller.UpdateStatus(this.opProgress, this.opMessage);
        }

        private void OpProgress()
        {
            // Only increases; the form decides how to scale the count.
            this.opProgress++;
        }
    }
}
