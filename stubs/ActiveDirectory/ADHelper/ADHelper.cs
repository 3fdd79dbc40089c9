// Stand-in for the Active Directory look-up of a mailbox's primary SMTP address (MEC.ADHelper). The directory
// is an XML file named by the setting "ADDirectoryFile" (appSettings key, else environment variable):
// <mailboxes><mailbox primary="alice@example.com"><proxy>smtp:a.smith@example.com</proxy></mailbox></mailboxes>
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace MEC
{
    public class ADHelper
    {
        private const string CATEGORY = "ActiveDirectory.StandIn";

        public const string SETTING = "ADDirectoryFile";

        public string GetPrimaryAddress(string address)
        {
            string file = ConfigurationManager.AppSettings[SETTING];
            if (string.IsNullOrEmpty(file))
                file = Environment.GetEnvironmentVariable(SETTING);
            XmlDocument directory = new XmlDocument();
            directory.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));

            string wanted = StripPrefix(address);
            foreach (XmlElement mailbox in directory.SelectNodes("/mailboxes/mailbox"))
            {
                string primary = mailbox.GetAttribute("primary");
                bool owns = string.Equals(primary, wanted, StringComparison.OrdinalIgnoreCase);
                foreach (XmlElement proxy in mailbox.SelectNodes("proxy"))
                    owns = owns || string.Equals(StripPrefix(proxy.InnerText), wanted, StringComparison.OrdinalIgnoreCase);
                if (owns)
                {
                    Trace.WriteLine(address + " belongs to mailbox " + primary, CATEGORY);
                    return primary;
                }
            }
            Trace.WriteLine(address + " belongs to no mailbox", CATEGORY);
            return address;
        }

        private static string StripPrefix(string address)
        {
            address = address.Trim();
            return address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) ? address.Substring(5) : address;
        }
    }
}
