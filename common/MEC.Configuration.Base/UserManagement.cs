using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Users allowed into the web configuration UI (UserManagement.xml).
    /// </summary>
    [Serializable]
    public class UserManagement
    {
        public UserManagement()
        {
            UserList = new List<User>();
        }

        public bool UsingActiveDirectory { get; set; }

        public List<User> UserList { get; set; }
    }

    [Serializable]
    public class User
    {
        public string Sid { get; set; }

        public string Username { get; set; }
    }

    /// <summary>
    /// Forms authentication values of the web configuration UI when a remote directory is used.
    /// </summary>
    public static class FormsAuthValues
    {
        public const string FORM_NAME = ".MECAUTH";
        public const string LOGIN_URL = "Login.aspx";
        public const string PATH = "/";
        public const int TIMEOUT = 30;
    }
}
