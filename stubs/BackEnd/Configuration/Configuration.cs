// Stand-in for the product's antispam configuration object (reached by .NET remoting in the
// Attendant service). Its values live in an XML file named by the appSettings key "AntispamConfigFile";
// changes are kept until WriteRefresh writes them to the file.
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace SelraNix.ML.MECS
{
    public interface IConfiguration
    {
        string GetQuarantinePath();

        void SetQuarantinePath(string path);

        string GetQuarantineURL();

        int GetQuarSiteId();

        void SetQuarURL(int siteId, string url);

        void WriteRefresh();

        void GetMoveToExchangeUsernamePassword(out string username, out string password);

        void SetMoveToExchangeUsernamePassword(string username, string password);
    }

    public class Configuration : MarshalByRefObject, IConfiguration
    {
        private AntispamSettings m_pending;

        public static IConfiguration CreateInstance()
        {
            return new Configuration();
        }

        public string GetQuarantinePath()
        {
            return Settings.QuarantinePath;
        }

        public void SetQuarantinePath(string path)
        {
            Pending.QuarantinePath = path;
        }

        public string GetQuarantineURL()
        {
            return Settings.QuarantineURL;
        }

        public int GetQuarSiteId()
        {
            return Settings.QuarSiteId;
        }

        public void SetQuarURL(int siteId, string url)
        {
            Pending.QuarSiteId = siteId;
            Pending.QuarantineURL = url;
        }

        public void WriteRefresh()
        {
            XmlSerializer s = new XmlSerializer(typeof(AntispamSettings));
            using (FileStream fs = new FileStream(SettingsFile, FileMode.Create))
            {
                s.Serialize(fs, Settings);
            }
            m_pending = null;
        }

        public void GetMoveToExchangeUsernamePassword(out string username, out string password)
        {
            username = Settings.MoveToExchangeUsername;
            password = Settings.MoveToExchangePassword;
        }

        public void SetMoveToExchangeUsernamePassword(string username, string password)
        {
            Pending.MoveToExchangeUsername = username;
            Pending.MoveToExchangePassword = password;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string SettingsFile
        {
            get
            {
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["AntispamConfigFile"]));
            }
        }

        private AntispamSettings Settings
        {
            get
            {
                if (m_pending != null)
                {
                    return m_pending;
                }
                XmlSerializer s = new XmlSerializer(typeof(AntispamSettings));
                using (FileStream fs = new FileStream(SettingsFile, FileMode.Open, FileAccess.Read))
                {
                    return (AntispamSettings)s.Deserialize(fs);
                }
            }
        }

        private AntispamSettings Pending
        {
            get
            {
                if (m_pending == null)
                {
                    m_pending = Settings;
                }
                return m_pending;
            }
        }
    }

    public class AntispamSettings
    {
        public string QuarantinePath { get; set; }

        public string QuarantineURL { get; set; }

        public int QuarSiteId { get; set; }

        public string MoveToExchangeUsername { get; set; }

        public string MoveToExchangePassword { get; set; }
    }
}
