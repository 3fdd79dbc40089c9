/*
 * The fields fall into the mail item's own data (target folder, recipients, raw message path) and
 * Exchange Web Services connection options (credentials, version, autodiscover hop limit,
 * self-signed certificate acceptance, URL).
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;

using SelraNix.ML.QAS.Plugins.webref;

[assembly: InternalsVisibleTo("Tests")]

namespace SelraNix.ML.QAS.Plugins
{
    //
    // What the move-to-Exchange-folder action needs for one mail item.
    //
    public class MTEFInfoClass
    {
        public string MailboxFolder;
        public Array Recipients;
        public string RawDataFullPath;

        public NetworkCredential Credentials;
        public ExchangeVersionType ExchangeVersion;
        public int AutoDiscoverMaxHops;
        public bool AllowSelfSignedCertificates;
        public string EWSUrl;
    }
}
