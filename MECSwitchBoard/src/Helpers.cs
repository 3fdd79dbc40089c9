/*
 * Finds the folders, registry keys and configuration services of the installed product parts, and
 * changes their settings for the switchboard tool. The constructor reads registrykey.ini from the
 * current directory to fill the key and folder fields. Most properties and methods then build
 * debug-log folders, sub-keys and config-file paths from those fields, so a failed read leaves
 * them empty or built from defaults. Registry reads try the 32-bit view before the 64-bit view,
 * and XML edits load, change and save the whole file. The remote configuration services are cached
 * in fields and moved to AttendantServicePort when it is positive, and external processes run
 * synchronously by polling a flag that the Exited handler sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using SelraNix.ML.MECS;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Xml;
using System.DirectoryServices;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Linq;
using System.ServiceProcess;
using System.Runtime.Remoting;
using MEC;
using MEC.Configuration.Base;
using System.Configuration;


namespace MECSwitchBoard
{
    /// <summary>
    /// Holds per-instance state that is filled once by the constructor through ReadRegistryKeyIni,
    /// so every path and key it hands out depends on that first read.
    /// </summary>
    public class Helpers
    {
        #region Class Variables

        /// <summary>
        /// Trace category passed with every Trace.WriteLine in this class, so all of its output can
        /// be filtered together.
        /// </summary>
        private const string CATEGORY     = "Switchboard";
        /// <summary>
        /// Relative file name, so both File.Exists and the later Path.Combine resolve it against
        /// Environment.CurrentDirectory rather than the executable's folder.
        /// </summary>
        private const string REGKEY_INIFILE = "registrykey.ini";
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE taken from the "usekey" ini entry; ProductRegKey
        /// and every ProductRegKey* sub-key are built on it.
        /// </summary>
        private string regKeyIni          = string.Empty;
        private string productFolder      = string.Empty;
        private string debugFolder        = string.Empty;
        private string antiSpamkeyIni     = string.Empty;
        private string emailSecurityKeyIni = string.Empty;
        private string productFolderAS    = string.Empty;
        private string productFolderESEC  = string.Empty;
        /// <summary>
        /// Starts as the default sub-folder name used when the ini has no emailsecuritykey.
        /// ReadRegistryKeyIni then overwrites it with the directory name taken from
        /// productFolderESEC.
        /// </summary>
        private string productNameESEC    = "EmailSecurity";
        private string productNameAS      = "Antispam";
        private string productFolderBackend = string.Empty;
        private string productNameBackend   = "Backend";         
        private string productFolderAttendant = string.Empty;
        private string productNameAttendant   = "Attendant";         
        /// <summary>
        /// Completion flag shared between CreateProcess, which polls it, and Process_Exited, which
        /// sets it on another thread. Access it only through SetProcessExitCode so that objLock
        /// guards it.
        /// </summary>
        private bool   m_bSetProcessExitCode = false;        
        /// <summary>
        /// Raw mode number read from configuration; -1 means "not read yet or the read failed", and
        /// SetExchangeInstalled only queries the service while it is -1.
        /// </summary>
        private int m_iMSExchangeInstalled = -1;
        /// <summary>
        /// Stays Error until SetExchangeInstalled or the ExchangeInstalled setter assigns it;
        /// IsUsingGFIMESMTPServer compares against it.
        /// </summary>
        private MSExchangeInstalled exchangeInstalled = MSExchangeInstalled.Error;
        /// <summary>
        /// A value of zero or below leaves the configuration services at the URI they already have;
        /// a positive value makes the Get*ConfigSrv methods reconnect them on this port.
        /// </summary>
        private int attendantServicePort = -1; // Rest Api Port
        /// <summary>
        /// Set only as a side effect of GetPlatform or by the property setter; nothing in this
        /// class resets it to false.
        /// </summary>
        private bool isWindows2008 = false;
        /// <summary>
        /// Static, so the lock is shared by all Helpers instances, not only by the one whose flag
        /// is being read.
        /// </summary>
        private static Object objLock = "MECSwitchBoardLock";
        /// <summary>
        /// Lazily created by GetAntiMalwareConfigSrv and replaced there by a proxy object when a
        /// port is configured.
        /// </summary>
        private MEC.ConfigurationServices.ConfigurationService antiMalwareConfigSrv = null;
        /// <summary>
        /// Lazily created by GetAntiSpamConfigSrv; like the field above, it may be replaced by a
        /// remoting proxy.
        /// </summary>
        private SelraNix.ML.MECS.IConfiguration antiSpamConfigSrv = null;

        /// <summary>
        /// Values of SYSTEM_INFO.wProcessorArchitecture that GetPlatform maps to the Platform enum.
        /// The unknown value is listed but is handled only through the default branch.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        /// <summary>
        /// Reports the machine's real architecture even when a 32-bit process runs on 64-bit
        /// Windows, which is why GetPlatform prefers it.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Reports the architecture as the calling process sees it. GetPlatform only uses it on
        /// systems older than version 5.1, where the native call is not used.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);
            
        /// <summary>
        /// Field order and types must match the Win32 SYSTEM_INFO layout, because the struct is
        /// filled by reference through P/Invoke with the default sequential layout.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            /// <summary>
            /// The only field this class reads after the call.
            /// </summary>
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }
        #endregion Class Variables

        #region Public Properties

        public string DebugFolder
        {
            get
            {
                // Not cached: each access opens the registry again, so a LogDir change made
                // elsewhere is seen at once.
                return GetRegistryEntry(regKeyIni, "Config", "LogDir");
            }
        }

        public string DebugMEFolder
        {
            get
            {
                return GetRegistryEntry(antiSpamkeyIni, "Config", "LogDir");
            }
        }

        public string DebugMSECFolder
        {
            get
            {
                return GetRegistryEntry(emailSecurityKeyIni, "Config", "LogDir");
            }
        }

        public string DebugWwwConfFolder
        {
            get
            {
                // The sub-key carries its own backslash, so GetRegistryEntry reads from
                // "<ProductRegKey>\WwwConf\Config". With ProductRegKey "K", for example, the key
                // opened is "K\WwwConf\Config".
                return GetRegistryEntry(ProductRegKey, "WwwConf\\Config", "LogDir");
            }
        }

        public string DebugsmtpWebHookFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, "smtpwebhook\\Config", "LogDir");
            }
        }

        public string DebugBackendFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, "Backend\\Config", "LogDir");
            }
        }

        public string DebugAttendantFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, "Attendant\\Config", "LogDir");
            }
        }

        public string DebugActionsFolder
        {
            get
            {
                return GetRegistryEntry(ProductRegKey, "ActionServices\\Config", "LogDir");
            }
        }


        /// <summary>
        /// The "Path" value of the usekey registry key, read once in ReadRegistryKeyIni; it stays
        /// empty if that read did not reach it.
        /// </summary>
        public string ProductFolder
        {
            get
            {
                return productFolder;
            }
        }

        public string ProductFolderAS
        {
            get
            {
                return productFolderAS;
            }
        }

        public string ProductFolderESEC
        { 
            get
            {
                return productFolderESEC;
            }
        }

        public string ProductFolderBackend
        {
            get
            {
                return productFolderBackend;
            }
        }

        public string ProductFolderAttendant
        {
            get
            {
                return productFolderAttendant;
            }
        }

        public string ProductFolderWWWConf
        { 
            get
            {
                // Built on every access from productFolder, so it is just "WwwConf" when
                // productFolder is empty.
                return Path.Combine(productFolder, "WwwConf");
            }
        }

        public string ProductNameAS
        { 
            get
            {
                return productNameAS;
            }
        }

        public string ProductNameESEC
        { 
            get
            {
                return productNameESEC;
            }
        }

        public string ProductNameBackend
        {
            get
            {
                return productNameBackend;
            }
        }

        public string ProductRegKey
        { 
            get
            {
                return regKeyIni;
            }
        }

        public string ProductRegKeyAS
        {
            get
            {
                return antiSpamkeyIni;
            }
        }

        public string ProductRegKeyESEC
        {
            get
            {
                return emailSecurityKeyIni;
            }
        }

        public string ProductRegKeyWwwConf
        {
            get
            {
                // Same composition as the other ProductRegKey* properties: ProductRegKey "K" gives
                // "K\WwwConf".
                return string.Format("{0}\\{1}", ProductRegKey, "WwwConf");
            }
        }

        public string ProductRegKeySmtpWebHook
        {
            get
            {
                return string.Format("{0}\\{1}", ProductRegKey, "smtpWebHook");
            }
        }

        public string ProductRegKeyBackend
        {
            get
            {
                return string.Format("{0}\\{1}", ProductRegKey, "Backend");
            }
        }

        public string ProductRegKeyAttendant
        {
            get
            {
                return string.Format("{0}\\{1}", ProductRegKey, "Attendant");
            }
        }

        public string ProductRegKeyActions
        {
            get
            {
                return string.Format("{0}\\{1}", ProductRegKey, "ActionServices");
            }
        }

        /// <summary>
        /// Every read and write goes through objLock, so the polling loop in CreateProcess and the
        /// Exited handler on its thread-pool thread see a consistent value.
        /// </summary>
        public bool SetProcessExitCode
        {
            get
            {
                lock (objLock)
                {
                    return m_bSetProcessExitCode;
                }                
            }
            set
            {
                lock (objLock)
                {
                    m_bSetProcessExitCode = value;
                }                
            }
        }

        public string UserMode
        {
            get
            {
                // Read from the Config sub-key of the anti-spam key, and returned as a raw string
                // ("" when missing).
                return GetRegistryEntry(antiSpamkeyIni,"Config","usermode");
            }
        }

        
        /// <summary>
        /// This is a string containing the folders that are the destination of Backed Up archives
        /// </summary>
        public string BackupCopiesFolders
        { 
            get
            {
                // Both paths are built from fields set in ReadRegistryKeyIni; with empty product
                // folders each one is just "SourceArchives".
                string folder = string.Empty;
                string folderMsec = string.Empty;

                folder = Path.Combine(ProductFolderAS,"SourceArchives");
                folderMsec = Path.Combine(ProductFolderESEC,"SourceArchives");
                
                // The two folders are joined by CRLF into one string, so callers that need them
                // separately must split on line breaks.
                return folder + "\r\n" + folderMsec;
            }
        }


        public MSExchangeInstalled ExchangeInstalled
        {
            get{ return exchangeInstalled;} 
            set{ exchangeInstalled = value;} 
        } // public ExchangeInstalled ExchangeInstalled

        public int AttendantServicePort
        {
            get{ return attendantServicePort;} 
            set{ attendantServicePort = value;} 
        } // public int AttendantServicePort

        public bool IsWindows2008
        {
            get{ return isWindows2008;} 
            set{ isWindows2008 = value;} 
        } // public bool IsWindows2008
        
        /// <summary>
        /// Set only by the constructor after a successful ini read; if ReadRegistryKeyIni fails it
        /// keeps the default false.
        /// </summary>
        public bool IsActiveDirectoryAvailable
        {
            get;
            set;
        } // public bool IsActiveDirectoryAvailable

        public bool IsUsingGFIMESMTPServer
        {
            get
            {
                try
                {
                    // Compares by enum order, so any MSExchangeInstalled member declared after
                    // Exchange2003 returns false without reading the registry.
                    if (ExchangeInstalled > MSExchangeInstalled.Exchange2003)
                    {
                        return false;
                    }
                    // A missing value comes back as "", and Convert.ToInt32("") throws
                    // FormatException. The catch below turns that into false, so only a non-zero
                    // number enables the result.
                    string useLocalSmtp = GetRegistryEntry(regKeyIni, "config", "use_local_smtp");
                    int iUseLocalSmtp = Convert.ToInt32(useLocalSmtp);
                    return iUseLocalSmtp != 0;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("IsUsingGFIMESMTPServer : exception {0}", e), CATEGORY);
                }
                return false;
            }
        } // public bool IsUsingGFIMESMTPServer

        #endregion Public Properties

        #region Constructor/Destructor
        public Helpers()
        {
            // Load the registrykey.ini file
            Trace.WriteLine("Reading ResistyKeyIni...", CATEGORY);
            // When the ini read fails the constructor returns early: the remote helper is never
            // contacted and the folder and key fields keep whatever the read managed to set.
            if(ReadRegistryKeyIni() == false)
            {
                return ;
            }            

            // read the value indicating whether AD is available
            RemotingActivator act = new RemotingActivator();
            IRemotingHelper rh = (IRemotingHelper)act.GetObject(typeof(IRemotingHelper));
            IsActiveDirectoryAvailable = rh.IsActiveDirectoryAvailable();
            rh = null;
        } // public Helpers()
        #endregion Constructor/Destructor

        #region Member Functions

        /// <summary>
        /// Joins key and sub-key, opens the key in the 32-bit registry view of HKEY_LOCAL_MACHINE
        /// and, only if it is absent there, in the 64-bit view. It returns "" when the key or value
        /// is missing or anything throws, so callers cannot tell "missing" from "empty".
        /// </summary>
        internal string GetRegistryEntry(string rKey, string rSubKey, string rValueName)
        {
            string val = string.Empty;
            try
            {
                using (RegistryKey baseKey32 = 
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                { 
                    // With an empty or null sub-key the key is used as given, which is how
                    // ReadRegistryKeyIni reads "Path" straight from the product key.
                    if (string.IsNullOrEmpty(rSubKey) == false)
                    {
                        rKey = rKey + "\\" + rSubKey ;
                    }
                    using (RegistryKey subKey = baseKey32.OpenSubKey(rKey))
                    {
                        if(subKey == null)
                        {
                            Trace.WriteLine("Warning: Registry key on the 32 Bit Hive NOT found",CATEGORY);

                            using (RegistryKey baseKey64 = 
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            {
                                using (RegistryKey subKey64 = baseKey64.OpenSubKey(rKey))
                                {
                                    if(subKey64 == null)
                                    {
                                        Trace.WriteLine(string.Format("Error: Registry key NOT found: {0}", 
                                                                    rKey),CATEGORY);                 
                                    }
                                    else
                                    {
                                        // Convert.ToString turns a missing value (null) into ""
                                        // and a DWORD into its decimal text, e.g. 1 becomes "1".
                                        val = Convert.ToString(subKey64.GetValue(rValueName));
                                    }
                                }
                            }
                        }
                        else
                        {
                            val = Convert.ToString(subKey.GetValue(rValueName));
                        }
                    }             
                }

                // Logs the combined key path, so the trace shows exactly which key was queried.
                Trace.WriteLine(string.Format("Reading regkey: {0}[{1}]={2}", rKey, rValueName, val), CATEGORY);
                return val;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Get Registry Entry failed: {0}", e.Message), CATEGORY);
                return string.Empty;
            }
        }//GetRegistryEntry

        /// <summary>
        /// Writes only to the 32-bit registry view. CreateSubKey creates any missing keys along the
        /// path and opens the last one writable. Failures such as missing permission are logged and
        /// reported as false.
        /// </summary>
        internal bool WriteRegistryEntry(string rKey, string rSubKey, string rValueName, 
                                       object rValue, RegistryValueKind rValueKind)
        {
            try
            {
                using (RegistryKey baseKey32 =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (string.IsNullOrEmpty(rSubKey) == false)
                    {
                        rKey = rKey + "\\" + rSubKey;
                    }
                    using (RegistryKey subKey = baseKey32.CreateSubKey(rKey))
                    {
                        subKey.SetValue(rValueName, rValue, rValueKind);
                    }
                }

                Trace.WriteLine(string.Format("Writing regkey: {0}[{1}]={2}", rKey, rValueName, rValue), CATEGORY);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                return false;
            }
        }//WriteRegistryEntry()

        /// <summary>
        /// Removes the VirusScan key under the MSExchangeIS service and, when enabled, writes it
        /// again pointing at the scanner DLL in ProductFolderESEC. Registry.LocalMachine uses the
        /// view that matches the process bitness, unlike the 32-bit-only helpers above.
        /// </summary>
        internal bool WriteVSAPIRegistryEntry(bool enabled)
        {
            try
            {
                // Ignore any errors. 
                try
                {
                    // DeleteSubKey throws when the key is absent or still has sub-keys; both cases
                    // are ignored. After a normal delete the OpenSubKey below returns null, so the
                    // default values are written again.
                    Registry.LocalMachine.DeleteSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan");
                }
                catch
                {}


                // With enabled false, only the deletion above runs and the method returns true;
                // disabling means removing the key.
                if (enabled == true)
                {
                    string sDLL = "vespa.dll";
                    // GetPlatform also sets isWindows2008 as a side effect. IA64 and AMD64 both
                    // map to X64, so either gets the _x64 DLL.
                    Platform platform = GetPlatform();
                    if (Platform.X64 == platform)
                    {
                        sDLL = "vespa_x64.dll";
                    }
                    string sPath = Path.Combine(ProductFolderESEC, sDLL);

                    RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan", true);
                    if (subKey == null)
                    {
                        using (RegistryKey isKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS", true))
                        {
                            // If the MSExchangeIS key itself is missing, isKey is null and the
                            // resulting exception makes the method return false without writing
                            // anything.
                            subKey = isKey.CreateSubKey("VirusScan");
                        }

                        // These tuning values are written only when the key had to be created; a
                        // key that survived the delete keeps its own values.
                        subKey.SetValue("EnableScanDeletion", 1);
                        subKey.SetValue("ScanningThreads", 3);
                        subKey.SetValue("ScanRtf", 1);
                        subKey.SetValue("ScanTimeout", 180);
                    }
                    // Convert.ToInt32 gives 1 for true and 0 for false, so the flags below are
                    // stored as DWORD values.
                    subKey.SetValue("Library", sPath);
                    subKey.SetValue("Enabled", Convert.ToInt32(true));
                    subKey.SetValue("BackgroundScanning", Convert.ToInt32(false));
                    subKey.SetValue("ProactiveScanning", Convert.ToInt32(true));
                    // An empty value name sets the key's default (unnamed) value.
                    subKey.SetValue("", "LANDETRO AV scanner for Microsoft Exchange Information Store");
                    subKey.SetValue("ReloadNow", 1);
                    subKey.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                return false;
            }
        }//WriteVSAPIRegistryEntry


        /// <summary>
        /// Loads &lt;ProductFolder&gt;\Data\product.config and replaces the &lt;add&gt; element
        /// whose key attribute equals sKey with a new one holding only key and value, or appends it
        /// when absent. Any other attributes on the old element are lost.
        /// </summary>
        internal bool WriteToProductConfigFile(string sKey, string sNewValue)
        {
            try
            {
                string productConfigFile = Path.Combine(ProductFolder, @"Data\product.config");
                Trace.WriteLine(string.Format("Product.config: {0}", productConfigFile), CATEGORY);

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while the file
                // loads.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(productConfigFile);

                // Relative to the document node, this selects the root element only when it is
                // named appSettings. With any other root, appSettingsNode is null and the append
                // or replace throws, giving false.
                XmlNode appSettingsNode = xmlDoc.SelectSingleNode("appSettings");
                XmlNode oldNode = xmlDoc.SelectSingleNode(string.Format("appSettings/add[@key='{0}']", sKey));

                XmlNode configNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", "");
                XmlAttribute keyAttribute = xmlDoc.CreateAttribute("key");
                keyAttribute.Value = sKey;
                XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
                valueAttribute.Value = sNewValue;
                configNode.Attributes.Append(keyAttribute);
                configNode.Attributes.Append(valueAttribute);

                // ReplaceChild keeps the setting at its old position in the file; a new key goes
                // to the end.
                if (oldNode == null)
                    appSettingsNode.AppendChild(configNode);
                else
                    appSettingsNode.ReplaceChild(configNode, oldNode);
                xmlDoc.Save(productConfigFile);
                Trace.WriteLine(string.Format("Written <add key={0} value={1}> to product.config", sKey, sNewValue), CATEGORY);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                return false;
            }
        }//WriteToProductConfigFile()

        /// <summary>
        /// Deletes the files directly inside each of the eight LogDir folders; sub-folders are not
        /// touched. A file that cannot be deleted is logged and skipped, so the method still
        /// returns true. Only a failure while collecting the files returns false.
        /// </summary>
        internal bool DeleteDebugLogs()
        {
            try
            {
                Trace.WriteLine("Deleting debug logs...", CATEGORY);

                List<string> filesToDelete = new List<string>();
                // Each Debug* property reads the registry now. A folder that is empty or missing
                // fails Directory.Exists and is skipped.
                foreach (string folder in new string[] { DebugFolder, DebugMEFolder, DebugMSECFolder, DebugWwwConfFolder,
                    DebugsmtpWebHookFolder, DebugActionsFolder, DebugAttendantFolder, DebugBackendFolder })
                {
                    if (Directory.Exists(folder))
                    {
                        filesToDelete.AddRange(Directory.GetFiles(folder));
                    }
                }

                // If two components share a LogDir, its files are listed twice; File.Delete does
                // not throw for a file that is already gone, so the second pass is harmless.
                foreach ( string file in filesToDelete)
                {                    
                    try
                    {
                        File.Delete(file);     
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error: {0} : {1}", ex.Message, file), CATEGORY);
                    }
                }

                Trace.WriteLine("Debug logs deleted successfully", CATEGORY);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                return false;
            }
        }//DeleteDebugLogs()


        /// <summary>
        /// Each section of the ini names an event GUID and a binding GUID, which together form an
        /// IIS metabase path for an SMTP event binding. Returns false at the first binding that is
        /// missing or whose name differs, and true when all match or the file has no sections.
        /// </summary>
        internal bool CheckSMTPBinding(string filePath)
        {
            IniFile smtpBindingIni = new IniFile(filePath);
            string[] sectionNames = smtpBindingIni.GetSectionNames();
            string bindingGUID = string.Empty;
            string eventGUID = string.Empty;
            string bindIISPath = string.Empty;

            if (sectionNames.Length != 0)
            {
                for (int i = 0; i < sectionNames.Length; i++)
                {
                    bindingGUID = smtpBindingIni.Read(sectionNames[i], "BindingGUID");
                    eventGUID = smtpBindingIni.Read(sectionNames[i], "EventGUID");
                    string smtpBindIISPath = string.Format(@"IIS://localhost/SmtpSvc/1/EventManager/EventTypes/{0}/bindings/{1}",
                                                              eventGUID, bindingGUID);
                    Trace.WriteLine(string.Format("Checking SMTP Binding: {0}", smtpBindIISPath), CATEGORY);

                    try
                    {
                        using (DirectoryEntry check = new DirectoryEntry(smtpBindIISPath))
                        {
                            // Reading Name binds the DirectoryEntry, so a path that does not exist
                            // throws here and the catch below returns false.
                            if (check.Name.CompareTo(bindingGUID) != 0)
                            {
                                return false;
                            }
                            else
                            {
                                Trace.WriteLine("SMTP Binding Exists", CATEGORY);
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Picks the system-info call by OS version, because GetNativeSystemInfo exists only from
        /// version 5.1. It maps the reported architecture: 0 gives X86, 6 or 9 give X64, anything
        /// else Unknown.
        /// </summary>
        internal Platform GetPlatform()
        {
            SYSTEM_INFO sys_info = new SYSTEM_INFO();

            // Check if Operating system is Win 2008
            if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                Environment.OSVersion.Version.Major >= 6)
            {
                // Version 6 or later counts as the newer server family; the field is only ever
                // raised to true here.
                isWindows2008 = true;
            }

            // For example, version 5.0 uses GetSystemInfo, while 5.1, 5.2 and 6.x use
            // GetNativeSystemInfo.
            if ((Environment.OSVersion.Version.Major > 5) ||
                ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1)))
            {
                GetNativeSystemInfo(ref sys_info);
            }
            else
            {
                GetSystemInfo(ref sys_info);
            }

            switch (sys_info.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return Platform.X86;
                case PROCESSOR_ARCHITECTURE_IA64:
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return Platform.X64;
                default:
                    return Platform.Unknown;
            }
        } // public platform GetPlatform()


        /// <summary>
        /// Determines installed Microsoft exchange server product.
        /// </summary>
        /// <param name="iModExch"></param>       
        private MSExchangeInstalled GetServerType(int iModExch)
        {
            MSExchangeInstalled returnVal;

            switch (iModExch)
            {
                case -1:
                    returnVal = MSExchangeInstalled.Error;
                    break;
                case 0:
                    returnVal = MSExchangeInstalled.IIS;
                    break;
                case 1:
                    returnVal = MSExchangeInstalled.Exchange2000;
                    break;
                case 2:
                    returnVal = MSExchangeInstalled.Exchange2003;
                    break;
                case 3:
                    returnVal = MSExchangeInstalled.Exchange2007; //Assumption - Exchange2007 is installed
                    break;
                case 4:
                    returnVal = MSExchangeInstalled.Exchange2010; //Assumption - Exchange2010 is installed
                    break;
                case 5:
                    returnVal = MSExchangeInstalled.Exchange2013; //Assumption - Exchange2013/Exchange2016 is installed
                    break;
                default:
                    // Only values outside -1..5 get here, so "above 2" means 6 or more and
                    // everything else is -2 or less.
                    if (iModExch > 2)
                    {
                        returnVal = MSExchangeInstalled.Exchange2010;
                    }
                    else
                    {
                        returnVal = MSExchangeInstalled.IIS;
                    }
                    Trace.WriteLine(string.Format("Warning: modexch was defaulted {0} [{1}]", iModExch, returnVal), CATEGORY);
                    break;
            }
            return returnVal;
        }//GetServerType

        /// <summary>
        /// Set up the server configuration.
        /// </summary>
        internal MSExchangeInstalled SetExchangeInstalled()
        {
            // Set up the server configuration.
            if (m_iMSExchangeInstalled == -1)
            {
                // The rule is closed in finally whether the read succeeds or fails, but only after
                // the value has been copied out.
                MEC.ConfigurationServices.IRule ruleExch = null;
                try
                {                    
                    MEC.ConfigurationServices.ConfigurationService antiMalwareConfig = GetAntiMalwareConfigSrv();
                    // Reads MODEXCH from the exchenv rule through the cached anti-malware service,
                    // which may be a remoting proxy when AttendantServicePort is set.
                    ruleExch = antiMalwareConfig.Read("Rule://exchenv/exchenv");
                    m_iMSExchangeInstalled = Convert.ToInt32(ruleExch.GetValue("MODEXCH"));
                    {
                        // UnInit runs only on the success path; the exception path goes straight
                        // to the catch.
                        antiMalwareConfig.UnInit();
                        antiMalwareConfig = null;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error: " + e.Message, CATEGORY);
                    // Resetting to -1 means the next call queries the service again instead of
                    // keeping a failed result.
                    m_iMSExchangeInstalled = -1;
                }
                finally
                {
                    if (ruleExch != null)
                    {
                        ruleExch.Close();
                    }
                }
            }

            // Set the server type.
            exchangeInstalled = GetServerType(m_iMSExchangeInstalled);
            Trace.WriteLine(string.Format("modexch: {0} [{1}]", m_iMSExchangeInstalled, exchangeInstalled), CATEGORY);

            return exchangeInstalled;
        }//SetExchangeInstalled()

        /// <summary>
        /// Starts a hidden process and waits until it exits.
        /// </summary>
        /// <returns>true is successfull, false if not</returns>
        internal bool CreateProcess(string fileName, string arguments, string workingDirectory)
        {
            string expandedArguments = string.Empty;
            Process runProc = null;
            try
            {                
                // The flag is cleared before Start so that an exit recorded by an earlier call
                // cannot end this wait at once.
                SetProcessExitCode = false; 
                runProc = new Process();
                runProc.StartInfo.FileName = fileName;
                // Only the arguments have their environment variables expanded, e.g.
                // "%TEMP%\a.log" becomes the real temp path; the file name is passed as given.
                expandedArguments = Environment.ExpandEnvironmentVariables(arguments);
                runProc.StartInfo.Arguments = expandedArguments;
                runProc.StartInfo.CreateNoWindow = true;
                runProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // With the shell used, fileName may be a document or a program found on the search
                // path. No output streams are redirected.
                runProc.StartInfo.UseShellExecute = true;
                // The working directory is only set when it is not the empty string; otherwise the
                // process gets the default.
                if (workingDirectory != string.Empty)
                {
                    runProc.StartInfo.WorkingDirectory = workingDirectory;
                }
                // Events are enabled and the handler attached before Start, so even a process that
                // exits at once raises Exited.
                runProc.EnableRaisingEvents = true;
                runProc.Exited += Process_Exited;
                runProc.Start();                

                while( SetProcessExitCode == false )
                {
                    // DoEvents keeps a calling UI thread responsive. The 100 ms sleep sets how
                    // often the flag is checked, so the method may return up to about 100 ms after
                    // the process ends.
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                
                String errorOrNot = "Process <{0} {1}> exited with ExitCode [{2}]";
                // The exit code is read before Close in finally, because it cannot be read after
                // the handle is released.
                if (runProc.ExitCode < 0)
                {
                    errorOrNot = "Error: " + errorOrNot;
                }

                Trace.WriteLine(string.Format(errorOrNot, 
                                                runProc.StartInfo.FileName, 
                                                runProc.StartInfo.Arguments, 
                                                runProc.ExitCode), CATEGORY);
                                            
                                                            
                if (runProc.ExitCode < 0)
                {                                                              
                    return false;                                              
               	} // if (runProc.ExitCode < 0)

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: {0} <{1} {2}>", 
                                                ex.Message, 
                                                fileName, 
                                                expandedArguments), CATEGORY);
                return false;
            }
            finally
            {
                if (runProc != null)
                { 
                    // Close releases the process handle whether the run succeeded, failed or
                    // threw.
                    runProc.Close();
                }
            }
        }


        /// <summary>
        /// Reads the 'registrykey.ini' file in the current MECSwitchBoard directory
        /// </summary>
        /// <returns></returns>
        private bool ReadRegistryKeyIni()
        {
            bool blnRetVal = true;
            // Checked relative to the current directory; if the file is missing, every field keeps
            // its initializer and false is returned.
            if (File.Exists(REGKEY_INIFILE))
            {
                IniFile regKeyIniFile = new IniFile(System.IO.Path.Combine(Environment.CurrentDirectory, REGKEY_INIFILE));
                string sec = "registrykey";
                string useKey = regKeyIniFile.Read(sec, "usekey");
                string antiSpamKey = regKeyIniFile.Read(sec, "antispamkey");
                string emailsecurityKey = regKeyIniFile.Read(sec, "emailsecuritykey");

                if (String.IsNullOrEmpty(useKey) == true)
                {
                    blnRetVal = false;
                    Trace.WriteLine( "ERROR: Reading useKey registry from registry.ini failed", CATEGORY);
                }
                else
                {
                    using (RegistryKey baseKey32 =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {                
                        using (RegistryKey subKey = baseKey32.OpenSubKey(useKey))
                        {
                            // A key absent from the 32-bit view only marks the result false;
                            // regKeyIni is still assigned below, and GetRegistryEntry can still
                            // find "Path" in the 64-bit view.
                            if (subKey == null )
                            {
                                Trace.WriteLine("ERROR: Cannot obtain registry entry " + useKey, CATEGORY);
                                baseKey32.Close();
                                blnRetVal = false;
                            }
                        }
                    }
                    this.regKeyIni = useKey;

                    Trace.WriteLine("RegKeyIni: " + regKeyIni, CATEGORY);
                    productFolder = GetRegistryEntry(regKeyIni, string.Empty, "Path");
                    Trace.WriteLine("Product folder: " + productFolder, CATEGORY);
                }

                if (string.IsNullOrEmpty(antiSpamKey) == true)
                {
                    Trace.WriteLine( "Error: Reading antispamKey from registry.ini failed. Reverting to default.", CATEGORY);
                    // Default folder is <productFolder>\<productNameAS>\ with a trailing
                    // separator, and the default key is "<usekey>\<productNameAS>".
                    productFolderAS = Path.Combine(productFolder, productNameAS + Path.DirectorySeparatorChar);
                    antiSpamkeyIni = string.Format("{0}{1}{2}", this.regKeyIni, "\\", productNameAS);
                }
                else          
                {                    
                    antiSpamkeyIni = antiSpamKey;
                    productFolderAS = GetRegistryEntry(antiSpamKey, string.Empty, "Path");
                }
                // Directory.Name gives the folder that holds the last segment: "C:\P\Antispam\"
                // yields "Antispam", while "C:\P\Antispam" without the trailing separator yields
                // "P".
                productNameAS = new System.IO.FileInfo(productFolderAS).Directory.Name;                


                if (string.IsNullOrEmpty(emailsecurityKey) == true)
                {
                    Trace.WriteLine( "Error: Reading emailsecuritykey from registry.ini failed. Reverting to default.", CATEGORY);
                    // Same default scheme as the anti-spam part: the folder gets a trailing
                    // separator and the key is "<usekey>\<productNameESEC>".
                    productFolderESEC = Path.Combine(productFolder, productNameESEC + Path.DirectorySeparatorChar);
                    emailSecurityKeyIni = string.Format("{0}{1}{2}", this.regKeyIni, "\\", productNameESEC);
                }
                else            
                {                    
                    emailSecurityKeyIni = emailsecurityKey;
                    productFolderESEC = GetRegistryEntry(emailsecurityKey, string.Empty, "Path");
                    Trace.WriteLine("EmailSecurity (MSEC) Product folder: " + productFolderESEC, CATEGORY);
                }
                productNameESEC = new System.IO.FileInfo(productFolderESEC).Directory.Name;

                // Backend
                productFolderBackend = Path.Combine(productFolder, productNameBackend + Path.DirectorySeparatorChar);
                productNameBackend = new System.IO.FileInfo(productFolderBackend).Directory.Name;  

                // Attendant
                productFolderAttendant = Path.Combine(productFolder, productNameAttendant + Path.DirectorySeparatorChar);
                productNameAttendant = new System.IO.FileInfo(productFolderAttendant).Directory.Name;  

                Trace.WriteLine("AntiSpam (ME) Product Folder: " + productFolderAS, CATEGORY);
                Trace.WriteLine("AntiSpam (ME) Product Name: " + productNameAS, CATEGORY);
                Trace.WriteLine("AntiSpam (ME) registrykey.ini entry: " + antiSpamkeyIni, CATEGORY);
                Trace.WriteLine("EmailSecurity (MSEC) Product Folder: " + productFolderESEC, CATEGORY);
                Trace.WriteLine("EmailSecurity (MSEC) Product Name: " + productNameESEC, CATEGORY);
                Trace.WriteLine("EmailSecurity (MSEC) registrykey.ini entry: " + emailSecurityKeyIni, CATEGORY);
                Trace.WriteLine("Backend folder Name: " + productFolderBackend, CATEGORY);
            }
            else
            {
                blnRetVal = false;
                Trace.WriteLine(string.Format("ERROR: Registry.ini file [{0}] failed", REGKEY_INIFILE), CATEGORY);
            }
            return blnRetVal;
        }//ReadRegistryKeyIni()



        /// <summary>
        /// Reads one setting from &lt;productFolder&gt;\Data\product.config. A missing key makes
        /// keyNode null, and the exception is caught, so "" is returned both for a missing key and
        /// for an empty value.
        /// </summary>
        internal string GetProductConfigFileValue(string sKey)
        {
            try
            {

                string productConfigFile = Path.Combine(productFolder, @"Data\product.config");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(productConfigFile);
                XmlNode keyNode = xmlDoc.SelectSingleNode(string.Format("appSettings/add[@key='{0}']", sKey));
                string val = keyNode.Attributes["value"].Value;
                Trace.WriteLine(string.Format("Reading <add key={0} value={1}> from product.config", sKey, val), CATEGORY);
                return val;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: GetProductConfigFileValue() failed whilst reading {0} with {1}", sKey, e.Message), CATEGORY);
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the path, moves to the containing folder when it names a file, and adds up the
        /// lengths of all files in that folder and its sub-folders. The total is returned in
        /// megabytes (bytes / 1024 / 1024) rounded to one decimal, e.g. 5,347,737 bytes gives 5.1.
        /// </summary>
        internal double GetFolderSize(string folderPath)
        {
            double returnVal = 0;
            try
            {
                folderPath = Path.GetFullPath(folderPath);
                FileAttributes attr = File.GetAttributes(folderPath);
                //detect whether its a directory or file
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                    folderPath = Path.GetDirectoryName(folderPath);

                Trace.WriteLine(string.Format("Getting the size of directory: {0}", folderPath), CATEGORY);

                //actual count
                foreach (string f in Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories))
                {
                    FileInfo fi = new FileInfo(f);
                    returnVal += fi.Length;
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: GetFolderSize failed to get directory size: {0}", e), CATEGORY);
            }

            if (returnVal > 0)
            {
                returnVal = returnVal / 1024 / 1024;
            }

            // Math.Round with one digit uses banker's rounding by default, so exact midpoints go
            // to the even digit.
            return Math.Round(returnVal, 1);
        }


        /// <summary>
        /// Returns the drive's total free bytes in gigabytes (bytes / 1024³) rounded to one
        /// decimal, e.g. 53,687,091,200 bytes gives 50.0. An invalid or unready drive is logged and
        /// reported as 0.
        /// </summary>
        internal double GetDriveFreeSpace(string drive)
        {
            double returnVal = 0;
            try
            {
                DriveInfo dInfo = new DriveInfo(drive);
                // TotalFreeSpace counts all free space on the volume, ignoring any per-user quota
                // that AvailableFreeSpace would apply.
                returnVal = dInfo.TotalFreeSpace / 1024d / 1024d / 1024d;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: GetDriveFreeSpace failed to get available free space: {0}", e), CATEGORY);
            }

            return Math.Round(returnVal, 1);
        }


        /// <summary>
        /// Hashes the file's full contents with MD5 and returns 32 lowercase hex characters, two
        /// per byte through the "x2" format. A file that cannot be opened or read gives "".
        /// </summary>
        internal string GetMD5Hash(string filePath)
        {
            byte[] returnVal = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    returnVal = md5.ComputeHash(fs);
                    fs.Close();
                }

                for (int i = 0; i < returnVal.Length; i++)
                {
                    sb.Append(returnVal[i].ToString("x2"));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: GetMD5Hash failed: {0}", e), CATEGORY);
            }

            return sb.ToString();
        }        


        /// <summary>
        /// Creates the anti-malware configuration service on first use and caches it. When
        /// AttendantServicePort is positive, it takes the object's remoting URI, swaps in that port
        /// and replaces the cached field with a proxy connected to the new URI. Later calls start
        /// from that proxy.
        /// </summary>
        internal MEC.ConfigurationServices.ConfigurationService GetAntiMalwareConfigSrv()
        {        
            if (antiMalwareConfigSrv == null)
            {
                antiMalwareConfigSrv = new MEC.ConfigurationServices.ConfigurationService();
            }

            if (AttendantServicePort > 0)
            {
                string url = RemotingServices.GetObjectUri(antiMalwareConfigSrv);
                UriBuilder builder = new UriBuilder(url);
                builder.Port = AttendantServicePort;
                antiMalwareConfigSrv = (MEC.ConfigurationServices.ConfigurationService) RemotingServices.Connect(typeof(MEC.ConfigurationServices.ConfigurationService), builder.ToString());
            }
            return antiMalwareConfigSrv;
        } // internal ConfigurationService GetAntiMalwareConfigSrv()



        /// <summary>
        /// Same lazy-create and port-redirect scheme as GetAntiMalwareConfigSrv, for the anti-spam
        /// configuration service.
        /// </summary>
        internal SelraNix.ML.MECS.IConfiguration GetAntiSpamConfigSrv()
        {
            if (antiSpamConfigSrv == null)
            {
                antiSpamConfigSrv = SelraNix.ML.MECS.Configuration.CreateInstance();
            }

            if (AttendantServicePort > 0)
            {
                // GetObjectUri takes a MarshalByRefObject, so the interface reference is cast to
                // the concrete Configuration class first.
                string url = RemotingServices.GetObjectUri((SelraNix.ML.MECS.Configuration)antiSpamConfigSrv);
                UriBuilder builder = new UriBuilder(url);
                builder.Port = AttendantServicePort;
                antiSpamConfigSrv = (SelraNix.ML.MECS.IConfiguration)RemotingServices.Connect(typeof(SelraNix.ML.MECS.Configuration), builder.ToString());
            }            
            return antiSpamConfigSrv;
        } // internal IConfiguration GetAntiSpamConfigSrv()


        /// <summary>
        /// Finds the two quarantine store folders and the root folder above each one.
        /// quarStoreMatch is true only when both roots are equal, ignoring case, and the shared
        /// root is then returned. The out values are set first so they hold defined values even
        /// when the method returns false.
        /// </summary>
        internal bool GetQuarantineStorePath(out string msecQuarStoreDir, out string meQuarStoreDir, out string quarStoreRootDir, out bool quarStoreMatch)
        {
            quarStoreMatch = false;
            msecQuarStoreDir = string.Empty;
            meQuarStoreDir = string.Empty;
            quarStoreRootDir = string.Empty;

            try
            {
                //Get the MSEC quarantine store path.                
                string quarStoreMSECRootDir = string.Empty;
                string backendConfigFile = Path.Combine(ProductFolderBackend, @"Bin", "MailEssentials.Backend.Service.exe");
                Trace.WriteLine(string.Format("Path to MailEssentials.Backend.Service.exe: [{0}]", backendConfigFile), CATEGORY);
                // OpenExeConfiguration takes the executable's path and loads the .config file next
                // to it, so the setting comes from the Backend service's own configuration.
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(backendConfigFile);
                KeyValueConfigurationElement msecQuarStoreEl = config.AppSettings.Settings["QuarStorePath"];                
                // Without a QuarStorePath setting, the store defaults to QuarStoreFB under the
                // email-security folder and the root to ProductFolder.
                if (msecQuarStoreEl == null) // Reverting to default
                {
                    quarStoreMSECRootDir = ProductFolder;
                    msecQuarStoreDir = Path.Combine(ProductFolderESEC, "QuarStoreFB");
                }
                else
                {
                    msecQuarStoreDir = msecQuarStoreEl.Value;
                    // This is a case-sensitive substring test: any path that contains
                    // ProductFolder counts as the default layout. Other paths are cut down by
                    // SplitPaths.
                    if (msecQuarStoreDir.Contains(ProductFolder)) // Default folder structure
                    {                                                
                        quarStoreMSECRootDir = ProductFolder;
                    }
                    else // Custom folder structure
                    {
                        quarStoreMSECRootDir = SplitPaths(msecQuarStoreEl.Value, this.productNameESEC, "MailSecurity");
                    }
                }
                Trace.WriteLine(string.Format("Get Quarantine Store Path from Backend\\Data\\prod.config: [{0}]", msecQuarStoreDir), CATEGORY);


                //Get the ME quarantine store path.
                string quarStoreMERootDir = string.Empty;
                IConfiguration antispamCfgSrv = GetAntiSpamConfigSrv();
                // The anti-spam store path comes from the anti-spam configuration service; an
                // empty answer falls back to ProductFolder for both the store and its root.
                meQuarStoreDir = antispamCfgSrv.GetQuarantinePath();
                antispamCfgSrv = null;

                if (String.IsNullOrEmpty(meQuarStoreDir) == true) // Reverting to default
                {
                    meQuarStoreDir = ProductFolder;
                    quarStoreMERootDir = ProductFolder;
                }
                else 
                {
                    if (meQuarStoreDir.Contains(ProductFolder)) // Default folder structure
                    {                                                
                        quarStoreMERootDir = ProductFolder;
                    }
                    else // Custom folder structure
                    {
                        quarStoreMERootDir = SplitPaths(meQuarStoreDir, this.productNameAS, "MailEssentials");
                    }
                
                }
                Trace.WriteLine(string.Format("Get Quarantine Store Path from MailEssentials config.mdb: [{0}]", meQuarStoreDir), CATEGORY);


                // Clean up the paths.
                meQuarStoreDir = Path.GetFullPath(meQuarStoreDir);
                msecQuarStoreDir = Path.GetFullPath(msecQuarStoreDir);
                meQuarStoreDir = meQuarStoreDir.TrimEnd(new char[] { Path.DirectorySeparatorChar });
                msecQuarStoreDir = msecQuarStoreDir.TrimEnd(new char[] { Path.DirectorySeparatorChar });


                // Compare the two Quarantine Store paths and assign the root directory.
                if (quarStoreMSECRootDir.Equals(quarStoreMERootDir, StringComparison.InvariantCultureIgnoreCase))
                {
                    quarStoreMatch = true; 
                    quarStoreRootDir = quarStoreMSECRootDir;
                    Trace.WriteLine("ME and MSEC Quarantine Store paths match.", CATEGORY);
                }
                else
                {
                    quarStoreMatch = false;
                    // When the roots differ, the product folder is returned as the common root.
                    quarStoreRootDir = productFolder;
                    Trace.WriteLine(string.Format("ME and MSEC Quarantine Store paths do not match. ME path: [{0}]    MSEC path: [{1}]", 
                                                    meQuarStoreDir, msecQuarStoreDir), CATEGORY);
                }

                Trace.WriteLine("Get Quarantine Store Path completed.", CATEGORY);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: GetQuarantineStorePath(): {0}", e.Message), CATEGORY);
                quarStoreMatch = false;
                return false;
            }
        } // internal bool GetQuarantineStorePath()


        /// <summary>
        /// Asks the anti-spam configuration service for the quarantine URL; any failure is logged
        /// and "" is returned.
        /// </summary>
        internal string GetQuarantinePublicURL()
        {
            string quarantinePublicURL = string.Empty;
            try
            {
                IConfiguration antispamCfgSrv = GetAntiSpamConfigSrv();
                quarantinePublicURL = antispamCfgSrv.GetQuarantineURL();                
                antispamCfgSrv = null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
            }

            Trace.WriteLine(string.Format("Get Quarantine Public URL: [{0}]", quarantinePublicURL), CATEGORY);
            return quarantinePublicURL;
        } // internal string GetQuarantinePublicURL()



        /// <summary>
        /// Splits the path on the directory separator and rebuilds it up to the segment before the
        /// first one equal to product or altProduct, ignoring case. For "D:\Q\EmailSecurity\Store"
        /// with product "EmailSecurity" it returns "D:\Q". With no matching segment, or a match in
        /// the first segment (which gives -1), the whole path is rebuilt.
        /// </summary>
        private string SplitPaths(string path, string product, string altProduct)
        {
            string returnPath = string.Empty;
            string[] foldersArray = path.Split(new char[] { Path.DirectorySeparatorChar });
            int foldersCount = -1; 
            for (int i = 0; i < foldersArray.Length; i++)
            {
                if ((String.Equals(foldersArray[i], product, StringComparison.InvariantCultureIgnoreCase) ||
                     String.Equals(foldersArray[i], altProduct, StringComparison.InvariantCultureIgnoreCase)) )
                {
                    foldersCount = i-1;
                    break;
                }
            }

            if (foldersCount == -1)
            { 
                foldersCount = foldersArray.Length-1;
            }

            // foldersCount is the zero-based count, so we need to include the item at foldersCount-1, i.e. we use <=
            for (int i = 0; i <= foldersCount; i++)
            {
                // Path.Combine with an empty segment, such as the one left by a trailing
                // separator, returns the left side unchanged.
                returnPath = Path.Combine(returnPath, foldersArray[i]);
                // If we're on the second item, that means we're at the root, so we need to add the trailing slash.
                if (i == 0) { returnPath += System.IO.Path.DirectorySeparatorChar; }
            }

            return returnPath;
        }




        /// <summary>
        /// Lists the names, without folder, of files in sFolder that match a pattern such as
        /// "*.config", not searching sub-folders. No match gives null with true; a missing or
        /// unreadable folder gives null with false, so callers must check both.
        /// </summary>
        internal bool GetAppConfigFiles(string sFolder, string sFileTypes, out string[] saFiles)
        {
            try { 
            DirectoryInfo folder = new DirectoryInfo(sFolder);

            FileInfo[] fileInfos = folder.GetFiles(sFileTypes);

            if (fileInfos.Length != 0)
            {
                saFiles = new string[fileInfos.Length];
                for (int i = 0; i < saFiles.Length; i++)
                {
                    saFiles[i] = fileInfos[i].Name;
                }
            }
            else
            {
                saFiles = null;
            }
            return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine( "ERROR: "+e.Message, CATEGORY);
                saFiles = null;
                return false;
            }
        }//GetAppConfigFiles()

        /// <summary>
        /// Adds or removes the trace logging lines to and from an app or web.config file
        /// </summary>
        /// <param name="sAppConfigFile"></param>
        /// <param name="bEnableTracing">If true - Enables Tracing, if false - disables</param>
        /// <returns>true success, false error</returns>
        internal bool SetManagedTracingSettings(string sAppConfigFile, bool bEnableTracing)
        {
            string stracingPath = "//configuration/system.diagnostics/trace/listeners";
            XmlTextReader xmlReader = null;

            try
            {
                if (bEnableTracing == true)
                {
                    Trace.WriteLine("Enabling trace settings for " + sAppConfigFile, CATEGORY);
                }
                else
                {
                    Trace.WriteLine("Disabling trace settings for " + sAppConfigFile, CATEGORY);
                }

                XmlDocument xmlDoc = new XmlDocument();
                // The file is read through an XmlTextReader that keeps it open, which is why the
                // reader is closed on every exit path and before Save writes the same file.
                xmlReader = new XmlTextReader(sAppConfigFile);
                xmlReader.XmlResolver = null;
                xmlDoc.Load(xmlReader);
                XmlNodeList traceListNodes = xmlDoc.SelectNodes(stracingPath);
                if (traceListNodes == null)
                {
                    Trace.WriteLine("No trace settings found for " + sAppConfigFile, CATEGORY);
                    xmlReader.Close();
                    return true;
                }

                if (traceListNodes.Count == 0)
                {
                    Trace.WriteLine("No trace settings found for " + sAppConfigFile, CATEGORY);
                    xmlReader.Close();
                    return true;
                }

                // The children are copied into a list first, because the loop removes and appends
                // nodes of the collection it would otherwise be walking.
                foreach (XmlNode traceNode in traceListNodes[0].ChildNodes.Cast<XmlNode>().ToList())
                {
                    switch (traceNode.NodeType)
                    {
                        case XmlNodeType.Element: //needs enabling/disabling
                            // Elements are only touched when disabling; when enabling they are
                            // already active and stay as they are.
                            if (traceNode.OuterXml.Trim().StartsWith("<add") == true && bEnableTracing == false) //Only disables
                            {
                                XmlNode commentNode = xmlDoc.CreateNode(XmlNodeType.Comment, "add", "");
                                commentNode.Value = traceNode.OuterXml;
                                traceListNodes[0].RemoveChild(traceNode);
                                traceListNodes[0].AppendChild(commentNode);
                            }
                            break;
                        case XmlNodeType.Comment: //needs enabling
                            if (traceNode.Value.Trim().StartsWith("<add") == true)
                            {
                                if (bEnableTracing == true)
                                {//This node needs enabling
                                    XmlDocument xmlDocE = new XmlDocument();
                                    xmlDocE.XmlResolver = null;
                                    // The comment text is parsed as its own document and the
                                    // element imported into the config document. Text that is not
                                    // well-formed XML throws, and the catch returns false without
                                    // saving any of the changes.
                                    xmlDocE.LoadXml(traceNode.Value.Trim());
                                    XmlNode addNode = xmlDocE.ChildNodes[0];
                                    traceListNodes[0].RemoveChild(traceNode);
                                    traceListNodes[0].AppendChild(xmlDoc.ImportNode(addNode, true));
                                }
                            }
                            break;
                    }
                }//foreach

                xmlReader.Close();

                xmlDoc.Save(sAppConfigFile);
                Trace.WriteLine("Trace settings successfully adjusted for " + sAppConfigFile, CATEGORY);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine( "Error: "+e.Message, CATEGORY);
                if (xmlReader != null)
                    xmlReader.Close();
                return false;
            }
        }//SetManagedTracingSettings()



        /// <summary>
        /// Writes the path to the Backend product.config first and then to the Attendant one. If
        /// the first write throws, the second is not tried, though an earlier successful write
        /// stays on disk. The final trace line is written whatever the outcome.
        /// </summary>
        internal bool SetMSECQuarantineStorePath(string quarantineStorePath)
        {

            bool returnVal = false;
            try
            {
                // Set path in Backend prod.config, and Attendant prod.config.
                UpdateMSECProdConf(Path.Combine(ProductFolderBackend, @"Data", "product.config"), quarantineStorePath);
                UpdateMSECProdConf(Path.Combine(ProductFolderAttendant, @"Data", "product.config"), quarantineStorePath);
                returnVal = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: SetMSECQuarantineStorePath(): {0}", e.Message), CATEGORY);
                returnVal = false;
            }

            Trace.WriteLine(string.Format("Set MSEC Quarantine Store Path: [{0}]", quarantineStorePath), CATEGORY);
            return returnVal;
        } // internal bool SetMSECQuarantineStorePath(string quarantineStorePath)


        /// <summary>
        /// Updates the value attribute of the QuarStorePath entry in place, keeping its other
        /// attributes, or appends a new entry under the root. A root that is not appSettings leaves
        /// appSettings null and the exception goes to the caller's catch.
        /// </summary>
        private void UpdateMSECProdConf(string configFile, string quarStorePath)
        {
            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configFile);
            System.Xml.XmlElement el = (System.Xml.XmlElement)doc.SelectSingleNode("/appSettings/add[@key='QuarStorePath']");            

            if (el != null)
            {
                el.SetAttribute("value", quarStorePath);
            }
            else
            {
                System.Xml.XmlNode appSettings = doc.SelectSingleNode("/appSettings");
                System.Xml.XmlElement newel = doc.CreateElement("add");
                newel.SetAttribute("key", "QuarStorePath");
                newel.SetAttribute("value", quarStorePath);
                appSettings.AppendChild(newel);
            }

            doc.Save(configFile);
        } // private void UpdateMSECProdConf(string configFile, string quarStorePath)

        /// <summary>
        /// Sets the path on the anti-spam configuration service and then calls WriteRefresh on the
        /// same reference. Any exception is logged and reported as false.
        /// </summary>
        internal bool SetMEQuarantineStorePath(string quarantineStorePath)
        {

            bool returnVal = false;
            try
            {
                IConfiguration antispamCfgSrv = GetAntiSpamConfigSrv();
                antispamCfgSrv.SetQuarantinePath(quarantineStorePath);
                antispamCfgSrv.WriteRefresh();
                antispamCfgSrv = null;
                returnVal = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: SetMEQuarantineStorePath(): {0}", e.Message), CATEGORY);
                returnVal = false;
            }

            Trace.WriteLine(string.Format("Set ME Quarantine Store Path: [{0}]", quarantineStorePath), CATEGORY);
            return returnVal;
        } // internal bool SetMEQuarantineStorePath(string quarantineStorePath)




        /// <summary>
        /// The public URL is stored against the site ID that the service itself reports, so both
        /// calls go to the same cached service before WriteRefresh.
        /// </summary>
        internal bool SetQuarantinePublicURL(string quarantinePublicURL)
        {
            bool returnVal = false;
            int quarantineSiteId = -1;
            try
            {
                IConfiguration antispamCfgSrv = GetAntiSpamConfigSrv();
                quarantineSiteId = antispamCfgSrv.GetQuarSiteId();
                antispamCfgSrv.SetQuarURL(quarantineSiteId, quarantinePublicURL);
                antispamCfgSrv.WriteRefresh();
                antispamCfgSrv = null;
                returnVal = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e.Message, CATEGORY);
                returnVal = false;
            }

            Trace.WriteLine(string.Format("Set Quarantine Public URL: [{0}]", quarantinePublicURL), CATEGORY);
            return returnVal;
        } // internal bool SetQuarantinePublicURL(string quarantinePublicURL)


        #region private Event_Handlers
        /// <summary>
        /// Raised on a thread-pool thread when the started process ends; setting the flag through
        /// the locked property ends the polling loop in CreateProcess.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            SetProcessExitCode = true;
        } //Process_Exited()
        #endregion private Event_Handlers

        #endregion Member Functions
    }//Helpers


} //namespace
