/*
 * Manages the product's directory connection settings. It loads them through a remoting helper and
 * keeps a loaded copy plus a separate editable copy. It fills the editable copy from the
 * switchboard form, tests it against the server and saves it. Load must run first, because
 * SettingsChanged and updateADSettings read the loaded copy, and a failed load falls back to local
 * AD. Save also rewrites the web.config authentication section to forms authentication, then
 * refreshes the stored user list, filling in missing SIDs.
 */
using System;
using MEC.Configuration.Base;
using Diag = System.Diagnostics;
using System.IO;
using System.Web.Configuration;
using System.Configuration;
using MEC.Sid;

namespace MECSwitchBoard
{
    public class RemoteDirectory
    {
        protected const string CATEGORY = "Switchboard";

        /// <summary>
        /// adSettingsLoad holds the settings as read and is replaced only during Load. adSettings
        /// is the working copy that SettingsChanged compares against it and that Save sends.
        /// </summary>
        ADSettings adSettingsLoad;
        ADSettings adSettings;
        Settings settings;
        Helpers hlp;

        internal RemoteDirectory(Settings settings, Helpers hlp)
        {
            this.settings = settings;
            this.hlp = hlp;
        }

        /// <summary>
        /// Each call creates a new remoting activator and helper proxy rather than reusing one.
        /// When the loaded settings have no remote section, a default is filled in: port 389 (the
        /// standard LDAP port), no SSL, empty server and credentials. This lets later code read
        /// RemoteAD without null checks. The finally block copies the outcome into a separate
        /// working object, so edits made through ADSettings do not alter ADSettingsLoad.
        /// </summary>
        public virtual void Load()
        {
            try
            {
                MEC.RemotingActivator remoting = new MEC.RemotingActivator();
                IRemotingHelper remHelper = (IRemotingHelper)remoting.GetObject(typeof(IRemotingHelper));
                adSettingsLoad = remHelper.GetADSettings();
                if (adSettingsLoad.RemoteAD == null)
                {
                    adSettingsLoad.RemoteAD = new RemoteAD();
                    adSettingsLoad.RemoteAD.IsSSL = false;
                    adSettingsLoad.RemoteAD.Password = string.Empty;
                    adSettingsLoad.RemoteAD.Port = 389;
                    adSettingsLoad.RemoteAD.Server = string.Empty;
                    adSettingsLoad.RemoteAD.Username = string.Empty;
                    adSettingsLoad.RemoteAD.IsLANDETRODirectory = false;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing settings file keeps any settings from an earlier Load and only marks
                // them local; any other error, handled below, discards them for a fresh local
                // object.
                Diag.Trace.WriteLine("Warning: File ADSettings.xml was not found. Setting AD Settings as LOCAL", CATEGORY);
                this.SetADSettingsLocal(false);
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Failure whilst loading ADSettings.xml: {0}", ex.Message), CATEGORY);
                Diag.Trace.WriteLine("Warning: Setting AD Settings as LOCAL", CATEGORY);
                this.SetADSettingsLocal(true);
            }
            finally
            {
                this.SetADSettings(adSettingsLoad);
            }
        }

        /// <summary>
        /// With genericException false, an existing adSettingsLoad is kept and only switched to
        /// local. With true, or when nothing was loaded yet, a fresh object with an empty RemoteAD
        /// replaces it. Errors here are only logged, so Load's finally still runs.
        /// </summary>
        private void SetADSettingsLocal(bool genericException)
        {
            try
            {
                if (genericException || adSettingsLoad == null)
                {
                    adSettingsLoad = new ADSettings();
                    adSettingsLoad.RemoteAD = new RemoteAD();
                }
                adSettingsLoad.IsLocalAD = true;
            }
            catch (Exception ex)
            {

                Diag.Trace.WriteLine(string.Format("Error: Failure whilst making AD Settings as Local: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Builds a new object and copies each field, including the remote section, so the working
        /// copy shares no RemoteAD instance with the argument. If the argument or its RemoteAD is
        /// null, the exception is logged. adSettings then stays a new object holding only the
        /// fields copied before the failure.
        /// </summary>
        public void SetADSettings(ADSettings adSettingsRead)
        {
            try
            {
                adSettings = new ADSettings();
                adSettings.IsLocalAD = adSettingsRead.IsLocalAD;
                adSettings.RemoteAD = new RemoteAD();
                adSettings.RemoteAD.IsSSL = adSettingsRead.RemoteAD.IsSSL;
                adSettings.RemoteAD.Password = adSettingsRead.RemoteAD.Password;
                adSettings.RemoteAD.Port = adSettingsRead.RemoteAD.Port;
                adSettings.RemoteAD.Server = adSettingsRead.RemoteAD.Server;
                adSettings.RemoteAD.Username = adSettingsRead.RemoteAD.Username;
                adSettings.RemoteAD.IsLANDETRODirectory = adSettingsRead.RemoteAD.IsLANDETRODirectory;
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Failure whilst Setting AD Settings: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Order matters: the directory settings are sent through the remoting helper first, then
        /// web.config is edited and saved, then the user list is refreshed. A failure while editing
        /// web.config returns false even though the directory settings were already sent.
        /// ReloadUsers handles its own errors, so once config.Save succeeds this returns true.
        /// </summary>
        public virtual bool Save()
        {
            try
            {
                MEC.RemotingActivator remoting = new MEC.RemotingActivator();
                IRemotingHelper remHelper = (IRemotingHelper)remoting.GetObject(typeof(IRemotingHelper));
                remHelper.SetADSettings(adSettings);
                Configuration config = OpenConfigFile();
                AuthenticationSection authSection = (AuthenticationSection)config.GetSection("system.web/authentication");
                authSection.Mode = System.Web.Configuration.AuthenticationMode.Forms;
                authSection.Forms.Name = FormsAuthValues.FORM_NAME;
                authSection.Forms.LoginUrl = FormsAuthValues.LOGIN_URL;
                authSection.Forms.Path = FormsAuthValues.PATH;
                // TimeSpan takes hours, minutes and seconds here, so TIMEOUT is read as minutes;
                // for example, 30 gives a 30-minute forms timeout.
                authSection.Forms.Timeout = new System.TimeSpan(0, FormsAuthValues.TIMEOUT, 0);
                config.Save();
                this.ReloadUsers();
                return true;
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Failure whilst saving ADSettings.xml: {0}", ex.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Maps web.config in the product's www configuration folder as an exe configuration file,
        /// so System.Configuration can open and save it without a running web application.
        /// </summary>
        private Configuration OpenConfigFile()
        {
            FileInfo webConfigFileInfo = new FileInfo(Path.Combine(hlp.ProductFolderWWWConf, "web.config"));
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap { ExeConfigFilename = webConfigFileInfo.FullName };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Fetches the stored user list, sets its directory flag from the installation's user mode,
        /// resolves a SID for each user that has none, then saves the list back. Errors are logged,
        /// not thrown.
        /// </summary>
        private void ReloadUsers()
        {
            try
            {
                MEC.RemotingActivator remoting = new MEC.RemotingActivator();
                IRemotingHelper remHelper = (IRemotingHelper)remoting.GetObject(typeof(IRemotingHelper));
                UserManagement um = remHelper.GetUserManagementObject();
                //  On uninstall MSEC products still try to save the USERMANANGEMENT.XML file
                //  It is therefore important to disable the updating of the USERMANAGEMENT.XML 
                //  file if the installation is in ADO mode as this will create an 
                //  incorrectly formatted file. - 29th of March 2010.
                if (String.Equals(hlp.UserMode, "ADO", StringComparison.InvariantCultureIgnoreCase))
                    um.UsingActiveDirectory = false;
                else
                    um.UsingActiveDirectory = true;

                foreach (User u in um.UserList)
                {
                    // A try per user means one account that cannot be translated is logged and
                    // skipped, while the remaining users are still resolved and the list is still
                    // saved.
                    try
                    {
                        if (string.IsNullOrEmpty(u.Sid))
                        {
                            // NTAccount.Translate asks Windows to resolve the user name to a
                            // SecurityIdentifier, whose Value is its string form.
                            System.Security.Principal.NTAccount account = new System.Security.Principal.NTAccount(u.Username);
                            System.Security.Principal.SecurityIdentifier sid = (System.Security.Principal.SecurityIdentifier)account.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                            u.Sid = sid.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Diag.Trace.WriteLine(string.Format("Error: Error when getting the SID for Username [{0}], {1}", u.Username, ex.Message), CATEGORY);
                    }
                }
                remHelper.SaveUserManagementObject(um, false);
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Error whilst loading users from User Management Profile - UserManagement.xml: {0}", ex.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Requires Load to have run, since both objects and their RemoteAD sections are
        /// dereferenced. Compares IsLocalAD and five connection fields, using ordinal,
        /// case-sensitive string equality, so a server typed as "DC1" versus "dc1" counts as a
        /// change. IsLANDETRODirectory is not compared.
        /// </summary>
        public virtual bool SettingsChanged()
        {
            if (adSettings.IsLocalAD != adSettingsLoad.IsLocalAD)
                return true;
            if (adSettings.RemoteAD.IsSSL != adSettingsLoad.RemoteAD.IsSSL)
                return true;
            if (adSettings.RemoteAD.Password != adSettingsLoad.RemoteAD.Password)
                return true;
            if (adSettings.RemoteAD.Port != adSettingsLoad.RemoteAD.Port)
                return true;
            if (adSettings.RemoteAD.Server != adSettingsLoad.RemoteAD.Server)
                return true;
            if (adSettings.RemoteAD.Username != adSettingsLoad.RemoteAD.Username)
                return true;
            return false;
        }

        /// <summary>
        /// Branches on the loaded mode, not on a form control. When the loaded settings are remote,
        /// a fresh working object is built from the form's SSL, user, password, port and host
        /// fields. When they are local, the form is ignored and a local object is created. The
        /// working object is replaced either way, so an earlier IsLANDETRODirectory value is not
        /// carried over. Any exception, for example from ADSettingsLoad still being null, falls
        /// back to local settings.
        /// </summary>
        public virtual void updateADSettings(SwitchBoardForm form)
        {
            try
            {
                if (!ADSettingsLoad.IsLocalAD)
                {
                    ADSettings = new ADSettings();
                    ADSettings.RemoteAD = new RemoteAD();
                    ADSettings.RemoteAD.IsSSL = form.chkRDirSSL.Checked;
                    ADSettings.RemoteAD.Username = form.txtBxRDirUser.Text;
                    ADSettings.RemoteAD.Password = form.txtBxRDirPassword.Text;
                    int port;
                    // TryParse leaves port at 0 when the text is not a number, so "389" gives 389
                    // but "abc" or an empty box gives 0; its return value is not checked.
                    Int32.TryParse(form.txtBxRDirPort.Text, out port);
                    ADSettings.RemoteAD.Port = port;
                    ADSettings.RemoteAD.Server = form.txtBxRDirHost.Text;
                }
                else
                {
                    ADSettings = new ADSettings();
                    ADSettings.RemoteAD = new RemoteAD();
                    ADSettings.IsLocalAD = true;
                }
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Warn, error while updating ADSettings: {0}", ex.Message), CATEGORY);
                Diag.Trace.WriteLine(string.Concat("StackTrace: ", ex.StackTrace), CATEGORY);
                ADSettings = new ADSettings();
                ADSettings.RemoteAD = new RemoteAD();
                ADSettings.IsLocalAD = true;
            }
        }

        /// <summary>
        /// Refreshes the working settings from the form first, so the test uses what is on screen.
        /// A successful connection passes only if the server is not recognised as a LANDETRO
        /// directory. Such a server returns false, as does a failed connection or any exception.
        /// </summary>
        public virtual bool TestADSettings(SwitchBoardForm sbf)
        {
            this.updateADSettings(sbf);
            try
            {
                bool isLANDETRODir = false;
                bool okay = GetSId.IsRemoteADTestSuccessful(ADSettings.RemoteAD.Server, ADSettings.RemoteAD.Username, ADSettings.RemoteAD.Password, ADSettings.RemoteAD.Port, ADSettings.RemoteAD.IsSSL, ref isLANDETRODir);
                // The detected flag is stored on the working settings even when the test fails, so
                // a later Save sends it along.
                adSettings.RemoteAD.IsLANDETRODirectory = isLANDETRODir;

                if (okay && !isLANDETRODir)
                {
                    Diag.Trace.WriteLine("Testing Remote ADSettings returned true", CATEGORY);
                    return true;
                }
                else if (okay)
                {
                    Diag.Trace.WriteLine("Testing Remote ADSettings returned that the settings are those from LANDETRO Directory. Returning false. If this is really intenteded, the product should be reinstalled in LANDETRO Directory mode.", CATEGORY);
                    return false;
                }
                else
                {
                    Diag.Trace.WriteLine("Testing Remote ADSettings returned false", CATEGORY);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Error when Testing Rempote ADSettings with error: {0}", ex.Message), CATEGORY);
                Diag.Trace.WriteLine(string.Concat("StackTrace", ex.StackTrace), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// ADSettingsLoad is read-only outside the class; callers may replace ADSettings, and Save
        /// sends whatever object it holds at that moment.
        /// </summary>
        public ADSettings ADSettingsLoad { get { return adSettingsLoad; } }
        public ADSettings ADSettings { get { return adSettings; } set { this.adSettings = value; } }
    }
}
