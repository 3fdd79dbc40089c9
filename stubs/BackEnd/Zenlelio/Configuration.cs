// Stand-in for the antispam configuration service (SelraNix.ML.ZENLELIO). Its settings are an XML file named
// by the setting "ZenlelioSettingsFile" (appSettings key, else environment variable):
// <settings><MoveToExchangeUser>DOMAIN\user</MoveToExchangeUser><MoveToExchangePassword>encrypted</MoveToExchangePassword></settings>
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SelraNix.ML.ZENLELIO
{
    public interface IConfiguration
    {
        void GetMoveToExchangeUsernamePassword(ref string domainUser, ref string encryptedPassword);
    }

    public class Configuration : IConfiguration
    {
        private const string CATEGORY = "BackEnd.StandIn";

        public const string SETTING = "ZenlelioSettingsFile";

        private readonly string m_file;

        private Configuration(string file)
        {
            m_file = file;
        }

        public static IConfiguration CreateInstance()
        {
            string file = System.Configuration.ConfigurationManager.AppSettings[SETTING];
            if (string.IsNullOrEmpty(file))
                file = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(file))
                throw new InvalidOperationException("Configuration service: the setting " + SETTING + " is not set.");
            return new Configuration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        }

        public void GetMoveToExchangeUsernamePassword(ref string domainUser, ref string encryptedPassword)
        {
            XmlDocument settings = new XmlDocument();
            settings.Load(m_file);
            domainUser = settings.SelectSingleNode("/settings/MoveToExchangeUser").InnerText.Trim();
            encryptedPassword = settings.SelectSingleNode("/settings/MoveToExchangePassword").InnerText.Trim();
            Trace.WriteLine("Move-to-Exchange account read from " + m_file, CATEGORY);
        }
    }
}
