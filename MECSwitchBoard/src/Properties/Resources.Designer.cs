namespace MECSwitchBoard.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the texts of the messages and the images.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("MECSwitchBoard.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string MSG_Caption_MECSwitchboard { get { return ResourceManager.GetString("MSG_Caption_MECSwitchboard", resourceCulture); } }
        internal static string MSG_AppExit { get { return ResourceManager.GetString("MSG_AppExit", resourceCulture); } }
        internal static string MSG_FailedLoadSettings { get { return ResourceManager.GetString("MSG_FailedLoadSettings", resourceCulture); } }
        internal static string MSG_RestartSvc { get { return ResourceManager.GetString("MSG_RestartSvc", resourceCulture); } }
        internal static string MSG_Continue { get { return ResourceManager.GetString("MSG_Continue", resourceCulture); } }
        internal static string MSG_ServiceRestart { get { return ResourceManager.GetString("MSG_ServiceRestart", resourceCulture); } }
        internal static string MSG_RemoteDir_Settings_Pass { get { return ResourceManager.GetString("MSG_RemoteDir_Settings_Pass", resourceCulture); } }
        internal static string MSG_RemoteDir_Settings_Fail { get { return ResourceManager.GetString("MSG_RemoteDir_Settings_Fail", resourceCulture); } }
        internal static string MSG_LandetroDir_Settings_Pass { get { return ResourceManager.GetString("MSG_LandetroDir_Settings_Pass", resourceCulture); } }
        internal static string MSG_LandetroDir_Settings_Fail { get { return ResourceManager.GetString("MSG_LandetroDir_Settings_Fail", resourceCulture); } }
        internal static string MSG_ServiceRunPortRefused_RollbackErr { get { return ResourceManager.GetString("MSG_ServiceRunPortRefused_RollbackErr", resourceCulture); } }
        internal static string MSG_RPort_Complete_Fail { get { return ResourceManager.GetString("MSG_RPort_Complete_Fail", resourceCulture); } }
        internal static string MSG_UIModeHostNameChange_Warn { get { return ResourceManager.GetString("MSG_UIModeHostNameChange_Warn", resourceCulture); } }
        internal static string MSG_InternalError { get { return ResourceManager.GetString("MSG_InternalError", resourceCulture); } }
        internal static string MSG_ServiceFail_Err { get { return ResourceManager.GetString("MSG_ServiceFail_Err", resourceCulture); } }
        internal static string MSG_ServiceRunPortFail_Err { get { return ResourceManager.GetString("MSG_ServiceRunPortFail_Err", resourceCulture); } }
        internal static string MSG_ServiceRunPortRefused_LoadErr { get { return ResourceManager.GetString("MSG_ServiceRunPortRefused_LoadErr", resourceCulture); } }
        internal static string MSG_ServiceRunPortRefused_Err { get { return ResourceManager.GetString("MSG_ServiceRunPortRefused_Err", resourceCulture); } }
        internal static string MSG_CannotStopSvc { get { return ResourceManager.GetString("MSG_CannotStopSvc", resourceCulture); } }
        internal static string MSG_CannotStartSvc { get { return ResourceManager.GetString("MSG_CannotStartSvc", resourceCulture); } }
        internal static string MSG_UIModeIIS_VDExists_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_VDExists_Err", resourceCulture); } }
        internal static string MSG_RPort_Avail_Err { get { return ResourceManager.GetString("MSG_RPort_Avail_Err", resourceCulture); } }
        internal static string MSG_EnableME_Error { get { return ResourceManager.GetString("MSG_EnableME_Error", resourceCulture); } }
        internal static string MSG_DisableME_Error { get { return ResourceManager.GetString("MSG_DisableME_Error", resourceCulture); } }
        internal static string MSG_EnableMSEC_Error { get { return ResourceManager.GetString("MSG_EnableMSEC_Error", resourceCulture); } }
        internal static string MSG_DisableMSEC_Error { get { return ResourceManager.GetString("MSG_DisableMSEC_Error", resourceCulture); } }
        internal static string MSG_ClearLogs_Error { get { return ResourceManager.GetString("MSG_ClearLogs_Error", resourceCulture); } }
        internal static string MSG_EnableFailedMailsNotify { get { return ResourceManager.GetString("MSG_EnableFailedMailsNotify", resourceCulture); } }
        internal static string MSG_DisableFailedMailsNotify { get { return ResourceManager.GetString("MSG_DisableFailedMailsNotify", resourceCulture); } }
        internal static string MSG_EnableDebug_Error { get { return ResourceManager.GetString("MSG_EnableDebug_Error", resourceCulture); } }
        internal static string MSG_DisableDebug_Error { get { return ResourceManager.GetString("MSG_DisableDebug_Error", resourceCulture); } }
        internal static string MSG_KeepCopy_Error { get { return ResourceManager.GetString("MSG_KeepCopy_Error", resourceCulture); } }
        internal static string MSG_UIModeIIS_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_Err", resourceCulture); } }
        internal static string MSG_UIModeLocal_Err { get { return ResourceManager.GetString("MSG_UIModeLocal_Err", resourceCulture); } }
        internal static string MSG_UIModeLocal_Warn { get { return ResourceManager.GetString("MSG_UIModeLocal_Warn", resourceCulture); } }
        internal static string MSG_PublicUrl_Wrn { get { return ResourceManager.GetString("MSG_PublicUrl_Wrn", resourceCulture); } }
        internal static string MSG_UIModeIIS_InvalidChars_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_InvalidChars_Err", resourceCulture); } }
        internal static string MSG_UIModeIIS_VDSame_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_VDSame_Err", resourceCulture); } }
        internal static string MSG_UIModeIIS_AddrFormat_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_AddrFormat_Err", resourceCulture); } }
        internal static string MSG_UIModeIIS_RssAddrFormat_Err { get { return ResourceManager.GetString("MSG_UIModeIIS_RssAddrFormat_Err", resourceCulture); } }
        internal static string MSG_RPort_Range_Err { get { return ResourceManager.GetString("MSG_RPort_Range_Err", resourceCulture); } }
        internal static string MSG_RPort_Duplicate_Err { get { return ResourceManager.GetString("MSG_RPort_Duplicate_Err", resourceCulture); } }
        internal static string MSG_QuarStoreLoc_Drive_Err { get { return ResourceManager.GetString("MSG_QuarStoreLoc_Drive_Err", resourceCulture); } }
        internal static string MSG_QuarStoreLoc_Path_Err { get { return ResourceManager.GetString("MSG_QuarStoreLoc_Path_Err", resourceCulture); } }
        internal static string MSG_QuarStoreLocFolder_Path_Err { get { return ResourceManager.GetString("MSG_QuarStoreLocFolder_Path_Err", resourceCulture); } }
        internal static string MSG_QuarStoreSize_Err { get { return ResourceManager.GetString("MSG_QuarStoreSize_Err", resourceCulture); } }
        internal static string MSG_QuarStorePublicUrl_Err { get { return ResourceManager.GetString("MSG_QuarStorePublicUrl_Err", resourceCulture); } }
        internal static string MSG_RemoteDir_PortRange_Err { get { return ResourceManager.GetString("MSG_RemoteDir_PortRange_Err", resourceCulture); } }
        internal static string MSG_RemoteDir_Server_Err { get { return ResourceManager.GetString("MSG_RemoteDir_Server_Err", resourceCulture); } }
        internal static string MSG_RemoteDir_Credentials_Err { get { return ResourceManager.GetString("MSG_RemoteDir_Credentials_Err", resourceCulture); } }
        internal static string RES_CheckingPorts { get { return ResourceManager.GetString("RES_CheckingPorts", resourceCulture); } }
        internal static string RES_StopSvc { get { return ResourceManager.GetString("RES_StopSvc", resourceCulture); } }
        internal static string RES_StartSvc { get { return ResourceManager.GetString("RES_StartSvc", resourceCulture); } }
        internal static string RES_WaitingPorts { get { return ResourceManager.GetString("RES_WaitingPorts", resourceCulture); } }
        internal static string RES_ChangesApplied { get { return ResourceManager.GetString("RES_ChangesApplied", resourceCulture); } }
        internal static string RES_EnableME { get { return ResourceManager.GetString("RES_EnableME", resourceCulture); } }
        internal static string RES_DisableME { get { return ResourceManager.GetString("RES_DisableME", resourceCulture); } }
        internal static string RES_EnableMSEC { get { return ResourceManager.GetString("RES_EnableMSEC", resourceCulture); } }
        internal static string RES_DisableMSEC { get { return ResourceManager.GetString("RES_DisableMSEC", resourceCulture); } }
        internal static string RES_ClearLogs { get { return ResourceManager.GetString("RES_ClearLogs", resourceCulture); } }
        internal static string RES_KeepCopy { get { return ResourceManager.GetString("RES_KeepCopy", resourceCulture); } }
        internal static string RES_RemoteAD { get { return ResourceManager.GetString("RES_RemoteAD", resourceCulture); } }
        internal static string RES_RPortSwitch { get { return ResourceManager.GetString("RES_RPortSwitch", resourceCulture); } }
        internal static string RES_QuarStoreCreate { get { return ResourceManager.GetString("RES_QuarStoreCreate", resourceCulture); } }
        internal static string RES_QuarStoreDelete { get { return ResourceManager.GetString("RES_QuarStoreDelete", resourceCulture); } }
        internal static string RES_EnableUiModeIIS { get { return ResourceManager.GetString("RES_EnableUiModeIIS", resourceCulture); } }
        internal static string RES_EnableUiModeLocal { get { return ResourceManager.GetString("RES_EnableUiModeLocal", resourceCulture); } }
        internal static string RES_UIMode_Config { get { return ResourceManager.GetString("RES_UIMode_Config", resourceCulture); } }
        internal static string RES_Recover { get { return ResourceManager.GetString("RES_Recover", resourceCulture); } }
        internal static string RES_Gigabytes { get { return ResourceManager.GetString("RES_Gigabytes", resourceCulture); } }
        internal static string RES_Megabytes { get { return ResourceManager.GetString("RES_Megabytes", resourceCulture); } }

        internal static global::System.Drawing.Bitmap Green { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Green", resourceCulture); } }
        internal static global::System.Drawing.Bitmap Red { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Red", resourceCulture); } }
        internal static global::System.Drawing.Bitmap Other { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Other", resourceCulture); } }
        internal static global::System.Drawing.Bitmap Tracing { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Tracing", resourceCulture); } }
        internal static global::System.Drawing.Bitmap Troubleshooting { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Troubleshooting", resourceCulture); } }
        internal static global::System.Drawing.Bitmap UIMode { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("UIMode", resourceCulture); } }
        internal static global::System.Drawing.Bitmap Quarantine { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Quarantine", resourceCulture); } }
        internal static global::System.Drawing.Bitmap QuarantineUpgrade { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("QuarantineUpgrade", resourceCulture); } }
        internal static global::System.Drawing.Bitmap MoveToExchange { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("MoveToExchange", resourceCulture); } }
        internal static global::System.Drawing.Bitmap gfidir { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("gfidir", resourceCulture); } }

        internal static global::System.Drawing.Icon MECSwitchboard { get { return (global::System.Drawing.Icon)ResourceManager.GetObject("MECSwitchboard", resourceCulture); } }
    }
}
