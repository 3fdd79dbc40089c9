// Stand-in for the Attendant service's remoting helper (directory settings and web UI users).
// ADSettings.xml and UserManagement.xml live in the folder named by the appSettings key "DataFolder";
// the directory is available when the directory file (appSettings key "DirectoryFile") lists a
// server that is not a LANDETRO Directory.
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MEC.Configuration.Base;

namespace MEC.ServiceHost
{
    public class RemotingHelper : MarshalByRefObject, IRemotingHelper
    {
        public bool IsActiveDirectoryAvailable()
        {
            string file = Setting("DirectoryFile");
            if (!File.Exists(file))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode("/Directory/Server[@LandetroDirectory='false']") != null;
        }

        public ADSettings GetADSettings()
        {
            return Read<ADSettings>("ADSettings.xml");
        }

        public void SetADSettings(ADSettings settings)
        {
            Write("ADSettings.xml", settings);
        }

        public UserManagement GetUserManagementObject()
        {
            return Read<UserManagement>("UserManagement.xml");
        }

        public void SaveUserManagementObject(UserManagement userManagement, bool notify)
        {
            Write("UserManagement.xml", userManagement);
        }

        private static string Setting(string key)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[key]));
        }

        private static T Read<T>(string name)
        {
            string file = Path.Combine(Setting("DataFolder"), name);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(string.Format("{0} not found", name), file);
            }
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        private static void Write<T>(string name, T value)
        {
            using (FileStream fs = new FileStream(Path.Combine(Setting("DataFolder"), name), FileMode.Create))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, value);
            }
        }
    }
}
