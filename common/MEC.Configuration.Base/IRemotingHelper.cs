namespace MEC.Configuration.Base
{
    /// <summary>
    /// Remoting contract of the helper object served by the Attendant service:
    /// directory availability, directory settings and the web UI user list.
    /// </summary>
    public interface IRemotingHelper
    {
        bool IsActiveDirectoryAvailable();

        ADSettings GetADSettings();

        void SetADSettings(ADSettings settings);

        UserManagement GetUserManagementObject();

        void SaveUserManagementObject(UserManagement userManagement, bool notify);
    }
}
