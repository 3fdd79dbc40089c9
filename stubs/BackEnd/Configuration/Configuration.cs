// Stand-in for the product's antispam configuration object (reached by .NET remoting in the
// Attendant service). Its values live in an XML file named by the appSettings key "AntispamConfigFile".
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
    }

    public class Configuration : MarshalByRefObject, IConfiguration
    {
        private AntispamSettings m_settings;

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
            Settings.QuarantinePath = path;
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
            Settings.QuarSiteId = siteId;
            Settings.QuarantineURL = url;
        }

        public void WriteRefresh()
        {
            XmlSerializer s = new XmlSerializer(typeof(AntispamSettings));
            using (FileStream fs = new FileStream(SettingsFile, FileMode.Create))
            {
                s.Serialize(fs, Settings);
            }
            m_settings = null;
        }

        public void GetMoveToExchangeUsernamePassword(out string username, out string password)
        {
            username = Settings.MoveToExchangeUsername;
            password = Settings.MoveToExchangePassword;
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
                if (m_settings == null)
                {
                    XmlSerializer s = new XmlSerializer(typeof(AntispamSettings));
                    using (FileStream fs = new FileStream(SettingsFile, FileMode.Open, FileAccess.Read))
                    {
                        m_settings = (AntispamSettings)s.Deserialize(fs);
                    }
                }
                return m_settings;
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
