// Stand-in for the directory bind tests (LDAP binds against Active Directory or a LANDETRO Directory).
// The directory servers are listed in directory.xml in the stand-ins' folder named by the environment variable MEC_STANDINS:
// <Directory><Server Host="" Port="389" SSL="false" LandetroDirectory="false"><Account User="" Domain="" Password=""/></Server></Directory>
using System;
using System.Diagnostics;
using System.Xml;

namespace MEC.Sid
{
    public static class GetSId
    {
        private const string CATEGORY = "Directory";

        public static void ParseUsernameDomain(string full, out string user, out string domain)
        {
            user = full ?? string.Empty;
            domain = string.Empty;
            int slash = user.IndexOf('\\');
            int at = user.IndexOf('@');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            else if (at >= 0)
            {
                domain = user.Substring(at + 1);
                user = user.Substring(0, at);
            }
        }

        public static bool IsRemoteADTestSuccessful(string server, string user, string pwd, int port, bool ssl, ref bool isLandetroDir)
        {
            bool landetro;
            bool bound = Bind(server, user, pwd, port, ssl, out landetro);
            isLandetroDir = landetro;
            return bound;
        }

        public static bool IsLandetroDirectoryTestSuccessful(string server, string user, string pwd, int port, bool ssl, out bool isLandetroDir)
        {
            return Bind(server, user, pwd, port, ssl, out isLandetroDir);
        }

        private static bool Bind(string server, string user, string pwd, int port, bool ssl, out bool isLandetroDir)
        {
            isLandetroDir = false;
            try
            {
                string name, domain;
                ParseUsernameDomain(user, out name, out domain);
                XmlDocument doc = new XmlDocument();
                doc.Load(System.IO.Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "directory.xml"));
                foreach (XmlElement s in doc.DocumentElement.SelectNodes("Server"))
                {
                    if (!string.Equals(s.GetAttribute("Host"), server, StringComparison.OrdinalIgnoreCase) ||
                        s.GetAttribute("Port") != port.ToString() || bool.Parse(s.GetAttribute("SSL")) != ssl)
                    {
                        continue;
                    }
                    isLandetroDir = bool.Parse(s.GetAttribute("LandetroDirectory"));
                    foreach (XmlElement a in s.SelectNodes("Account"))
                    {
                        if (string.Equals(a.GetAttribute("User"), name, StringComparison.OrdinalIgnoreCase) &&
                            (domain.Length == 0 || string.Equals(a.GetAttribute("Domain"), domain, StringComparison.OrdinalIgnoreCase)) &&
                            a.GetAttribute("Password") == pwd)
                        {
                            return true;
                        }
                    }
                    Trace.WriteLine(string.Format("Bind to {0}:{1} refused for {2}", server, port, user), CATEGORY);
                    return false;
                }
                Trace.WriteLine(string.Format("Cannot connect to {0}:{1}", server, port), CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: directory bind failed: {0}", ex.Message), CATEGORY);
            }
            return false;
        }
    }
}
