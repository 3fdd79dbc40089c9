// Stand-in for Exchange autodiscover (MEC.Autodiscover): a mailbox that exists in the mailbox store on disk
// (Stubs.Exchange.MailboxStore) is answered with the stand-in server's EWS URL, taken from the setting
// "AutodiscoverEWSUrl" (appSettings key, else environment variable); an unknown mailbox is answered null.
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using Stubs.Exchange;

namespace MEC
{
    public class Autodiscover
    {
        private const string CATEGORY = "Exchange.StandIn";

        public const string SETTING = "AutodiscoverEWSUrl";

        private static string s_lastUser = "";
        private static string s_lastEWSUrl = "";

        public static string GetLastUser()
        {
            return s_lastUser;
        }

        public static string GetLastEWSUrl()
        {
            return s_lastEWSUrl;
        }

        public static void SetLastEWSUrlAndUser(string ewsUrl, string user)
        {
            s_lastEWSUrl = ewsUrl ?? "";
            s_lastUser = user ?? "";
        }

        /// <summary>
        /// This stub sends no request. It ignores credentials and allowSelfSignedCertificates,
        /// takes one hop and follows no redirect, whereas Exchange autodiscover is an authenticated
        /// HTTPS exchange that can redirect.
        /// </summary>
        public static AutodiscoverResponseXml Discover(string mailbox, ICredentials credentials, ref int maxHops, bool allowSelfSignedCertificates)
        {
            if (maxHops < 1)
            {
                Trace.WriteLine("Autodiscover: no hops left for " + mailbox, CATEGORY);
                return null;
            }
            maxHops--;

            string url = ConfigurationManager.AppSettings[SETTING];
            if (string.IsNullOrEmpty(url))
                url = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(url) || new MailboxStore().FindMailbox(mailbox) == null)
            {
                Trace.WriteLine("Autodiscover: nothing found for " + mailbox, CATEGORY);
                return null;
            }

            AutodiscoverResponseXml response = new AutodiscoverResponseXml();
            response.OutlookData = new OutlookDataXml();
            response.OutlookData.Account = new AccountXml();
            ProtocolXml protocol = new ProtocolXml();
            protocol.ASUrl = url;
            response.OutlookData.Account.Protocol = new ProtocolXml[] { protocol };
            return response;
        }

        public class AutodiscoverResponseXml
        {
            public OutlookDataXml OutlookData;
        }

        public class OutlookDataXml
        {
            public AccountXml Account;
        }

        public class AccountXml
        {
            public ProtocolXml[] Protocol;
        }

        public class ProtocolXml
        {
            public string ASUrl;
        }
    }
}
