/*
 * IsLocalAD chooses between the local domain and RemoteAD, which is null unless set. A new
 * RemoteAD has empty server, user name and password and port 389, the standard LDAP port; setting
 * IsSSL leaves Port unchanged.
 */
using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Directory settings (ADSettings.xml): the local domain or a remote directory server.
    /// </summary>
    [Serializable]
    public class ADSettings
    {
        public bool IsLocalAD { get; set; }

        public RemoteAD RemoteAD { get; set; }
    }

    [Serializable]
    public class RemoteAD
    {
        public RemoteAD()
        {
            Server = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            Port = 389;
        }

        public bool IsSSL { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        public bool IsLANDETRODirectory { get; set; }
    }
}
