/*
 * Holds the switchboard's option values in two parallel sets: working values that can be edited,
 * and "Load" copies that record what was read. The three Changed methods compare a working path,
 * public URL or port list against its loaded copy. Nearly every member is a plain field-backed
 * property with no validation, so whatever a caller assigns is kept as given. Three reset methods
 * each clear a separate group: working values, load values, and the four processing flags.
 */
using System;
using System.Collections.Generic;

namespace MECSwitchBoard
{
    public class Options
    {
        /// <summary>
        /// Working-value flags edited through the properties below; debug logging, email copy and
        /// failed-mail notify also have a Load twin that holds the value as read.
        /// </summary>
        private bool enableDebugLogging;
        private bool clearDebugLogs;
        private bool keepEmailCopy;
        private bool enableMSECProcessing;
        private bool enableMEProcessing;
        private bool disableMSECProcessing;
        private bool disableMEProcessing;
        private bool failedMailsNotify;
        private bool quarStoreMatch;
        private bool quarStoresMoved;
        private bool enableDebugLoggingLoad;
        private bool keepEmailCopyLoad;
        private bool failedMailsNotifyLoad;
        /// <summary>
        /// Store sizes and free space are kept exactly as assigned; this class does no arithmetic
        /// or range checks on them.
        /// </summary>
        private double quarStoreSize;
        private double meQuarStoreSize;
        private double quarStoreFreeSpace;
        private bool isUpgradeFromMSEC_ME;
        private bool moveMeQuarStore;
        private bool moveMsecQuarStore;
        private bool deleteMeQuarStore;
        private bool deleteMsecQuarStore;

        private MECuiModes uiMode = MECuiModes.NONE;
        /// <summary>
        /// Capacity 3 is only the initial allocation, and the list can hold any number of ports.
        /// RemotingPorts hands out this same instance, so a caller that adds to it changes the
        /// options directly. ResetValues clears it in place rather than replacing it.
        /// </summary>
        private List<int> remotingPorts = new List<int>(3);
        private string quarStoreRootPath = string.Empty;
        private string quarStorePublicUrl = string.Empty;

        #region load values
        /// <summary>
        /// Values as they were when loaded; the Changed methods compare the working fields against
        /// these, so these must be filled before those methods give a meaningful answer.
        /// </summary>
        private MECuiModes uiModeLoad = MECuiModes.NONE;
        private List<int> remotingPortsLoad = new List<int>(3);
        private string quarStorePathLoad = string.Empty;
        private string meQuarStorePathLoad = string.Empty;
        private string msecQuarStorePathLoad = string.Empty;
        private string quarStorePublicUrlLoad = string.Empty;
        #endregion

        #region General Properties
        public bool IsUpgradeFromMSEC_ME
        {
            get { return this.isUpgradeFromMSEC_ME; }
            set { this.isUpgradeFromMSEC_ME = value; }
        }

        public bool MoveMSECQuarStore
        {
            get { return this.moveMsecQuarStore; }
            set { this.moveMsecQuarStore = value; }
        }

        public bool MoveMEQuarStore
        {
            get { return this.moveMeQuarStore; }
            set { this.moveMeQuarStore = value; }
        }

        public bool EnableDebugLogging
        {
            get { return enableDebugLogging; }
            set { enableDebugLogging = value; }
        }

        public bool ClearDebugLogs
        {
            get { return this.clearDebugLogs; }
            set { this.clearDebugLogs = value; }
        }

        public bool KeepEmailCopy
        {
            get { return keepEmailCopy; }
            set { keepEmailCopy = value; }
        }

        public bool EnableMEProcessing
        {
            get { return this.enableMEProcessing; }
            set { this.enableMEProcessing = value; }
        }

        public bool EnableMSECProcessing
        {
            get { return this.enableMSECProcessing; }
            set { this.enableMSECProcessing = value; }
        }

        public bool DisableMEProcessing
        {
            get { return this.disableMEProcessing; }
            set { this.disableMEProcessing = value; }
        }

        public bool DisableMSECProcessing
        {
            get { return this.disableMSECProcessing; }
            set { this.disableMSECProcessing = value; }
        }

        public bool FailedMailsNotify
        {
            get { return this.failedMailsNotify; }
            set { this.failedMailsNotify = value; }
        }

        public MECuiModes UIMode
        {
            get { return uiMode; }
            set { uiMode = value; }
        }

        /// <summary>
        /// The setter stores the caller's list itself, so that list is shared, and a later
        /// ResetValues empties the caller's list too.
        /// </summary>
        public List<int> RemotingPorts
        {
            get { return remotingPorts; }
            set { this.remotingPorts = value; }
        }

        public string QuarStorePath
        {
            get { return quarStoreRootPath; }
            set { quarStoreRootPath = value; }
        }

        public string QuarStorePublicUrl
        {
            get { return quarStorePublicUrl; }
            set { this.quarStorePublicUrl = value; }
        }

        public double QuarStoreSize
        {
            get { return this.quarStoreSize; }
            set { this.quarStoreSize = value; }
        }

        public double MEQuarStoreSize
        {
            get { return this.meQuarStoreSize; }
            set { this.meQuarStoreSize = value; }
        }

        public double QuarStoreFreeSpace
        {
            get { return this.quarStoreFreeSpace; }
            set { this.quarStoreFreeSpace = value; }
        }

        public bool EnableDebugLoggingLoad
        {
            get { return this.enableDebugLoggingLoad; }
            set { this.enableDebugLoggingLoad = value; }
        }

        public bool KeepEmailCopyLoad
        {
            get { return this.keepEmailCopyLoad; }
            set { this.keepEmailCopyLoad = value; }
        }

        public bool FailedMailsNotifyLoad
        {
            get { return this.failedMailsNotifyLoad; }
            set { this.failedMailsNotifyLoad = value; }
        }

        public MECuiModes UIModeLoad
        {
            get { return uiModeLoad; }
            set { uiModeLoad = value; }
        }

        public List<int> RemotingPortsLoad
        {
            get { return remotingPortsLoad; }
            set { this.remotingPortsLoad = value; }
        }

        /// <summary>
        /// Compares ports position by position, so order matters. Loaded [8080, 8081] against
        /// working [8081, 8080] reports a change even though the same ports are present, while
        /// identical sequences return false.
        /// </summary>
        public bool RemotingPortsChanged()
        {
            if (RemotingPortsLoad.Count == RemotingPorts.Count)
            {
                for (int i = 0; i < RemotingPortsLoad.Count; i++)
                {
                    if (RemotingPortsLoad[i] != RemotingPorts[i])
                        return true;
                }
            }
            return false;
        }

        public string QuarStorePathLoad
        {
            get { return quarStorePathLoad; }
            set { this.quarStorePathLoad = value; }
        }

        public string MEQuarStorePathLoad
        {
            get { return this.meQuarStorePathLoad; }
            set { this.meQuarStorePathLoad = value; }
        }

        public string MSECQuarStorePathLoad
        {
            get { return this.msecQuarStorePathLoad; }
            set { this.msecQuarStorePathLoad = value; }
        }

        public bool QuarStoreMatch
        {
            get { return this.quarStoreMatch; }
            set { this.quarStoreMatch = value; }
        }

        public string QuarStorePublicUrlLoad
        {
            get { return quarStorePublicUrlLoad; }
            set { this.quarStorePublicUrlLoad = value; }
        }

        /// <summary>
        /// Both paths are expanded with GetFullPath and stripped of trailing separators, so
        /// "C:\Quar\" and "C:\Quar" compare equal and relative paths are resolved first. Any
        /// exception from GetFullPath, such as one for an empty path, counts as a change, so while
        /// either path is still at its empty default this returns true. The final comparison is
        /// ordinal and case-sensitive, so "C:\quar" and "C:\Quar" differ.
        /// </summary>
        public bool QuarStorePathLoadChanged()
        {
            string currentPath = string.Empty;
            string loadedPath = string.Empty;
            try
            {
                currentPath = System.IO.Path.GetFullPath(quarStoreRootPath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
                loadedPath = System.IO.Path.GetFullPath(quarStorePathLoad).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            }
            catch
            {
                return true;
            }
            if (currentPath.Equals(loadedPath))
                return false;

            return true;
        }

        public bool QuarStoresMoved
        {
            get { return this.quarStoresMoved; }
            set { this.quarStoresMoved = value; }
        }

        public bool DeleteMeQuarStore
        {
            get { return this.deleteMeQuarStore; }
            set { this.deleteMeQuarStore = value; }
        }

        public bool DeleteMsecQuarStore
        {
            get { return this.deleteMsecQuarStore; }
            set { this.deleteMsecQuarStore = value; }
        }

        public bool QuarStorePublicUrlChanged()
        {
            if (String.Equals(quarStorePublicUrl.ToLowerInvariant(), quarStorePublicUrlLoad.ToLowerInvariant()))
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// The store sizes, free space, QuarStoreMatch and QuarStoresMoved keep their values here;
        /// the four processing flags are cleared separately by ResetProcessingValues.
        /// </summary>
        public void ResetValues()
        {
            this.enableDebugLogging = false;
            this.clearDebugLogs = false;
            this.keepEmailCopy = false;
            this.failedMailsNotify = false;
            this.uiMode = MECuiModes.NONE;
            // Cleared in place, so any reference obtained earlier from RemotingPorts sees the list
            // emptied.
            this.remotingPorts.Clear();
            this.quarStoreRootPath = string.Empty;
            this.quarStorePublicUrl = string.Empty;
            this.isUpgradeFromMSEC_ME = false;
            this.moveMeQuarStore = false;
            this.moveMsecQuarStore = false;
            this.deleteMeQuarStore = false;
            this.deleteMsecQuarStore = false;
            this.isUpgradeFromMSEC_ME = false;
        }

        public void ResetLoadValues()
        {
            this.enableDebugLoggingLoad = false;
            this.KeepEmailCopyLoad = false;
            this.failedMailsNotifyLoad = false;
            this.uiModeLoad = MECuiModes.NONE;
            this.remotingPortsLoad.Clear();
            this.quarStorePathLoad = string.Empty;
            this.quarStorePublicUrlLoad = string.Empty;
        }

        /// <summary>
        /// Clears only the Enable and Disable flags for ME and MSEC, independent of the other two
        /// reset methods.
        /// </summary>
        public void ResetProcessingValues()
        {
            this.enableMSECProcessing = false;
            this.enableMEProcessing = false;
            this.disableMSECProcessing = false;
            this.disableMEProcessing = false;
        }

        /// <summary>
        /// None of the reset methods touch this flag, so it keeps its value until it is set again.
        /// </summary>
        public bool RequestPortReleaseWait { get; set; }
    }
}
