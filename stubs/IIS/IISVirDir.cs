// Stand-in for IIS (sites and virtual directories of the web server, reached through ADSI/metabase on
// Windows). The configuration is iis.xml in the stand-ins' folder named by the environment variable MEC_STANDINS:
// <Sites><Site Id="1" Name="Default Web Site" Url="http://host:80/"><VirtualDirectory Name="x" Path="/dir"/></Site></Sites>
using System;
using System.Collections;
using System.Xml;

namespace IISVirtualDirectory
{
    /// <summary>
    /// Reads the sites and virtual directories of iis.xml, and adds, changes or removes virtual
    /// directories in it. Every call loads the file again from the MEC_STANDINS folder, so changes
    /// saved by one instance are seen by the next. Creating a name that already exists on the site,
    /// ignoring case, only overwrites its Path.
    /// </summary>
    public class IISVirDir
    {
        private const string CATEGORY = "IIS";
        private readonly bool m_verbose;

        public IISVirDir(bool verbose)
        {
            m_verbose = verbose;
            Load();
        }

        public ArrayList ListWebSites()
        {
            ArrayList sites = new ArrayList();
            foreach (XmlElement site in Load().DocumentElement.SelectNodes("Site"))
            {
                sites.Add(new string[] { site.GetAttribute("Id"), site.GetAttribute("Name"), site.GetAttribute("Url") });
            }
            return sites;
        }

        public bool VirtualDirExists(int siteNum, string vdir)
        {
            XmlDocument doc = Load();
            XmlElement site = FindSite(doc, siteNum);
            return site != null && FindVirtualDir(site, vdir) != null;
        }

        public bool CreateVirtualDirectory(int siteNum, string vdir, string physicalPath, out string err)
        {
            err = string.Empty;
            try
            {
                XmlDocument doc = Load();
                XmlElement site = FindSite(doc, siteNum);
                if (site == null)
                {
                    err = string.Format("Web site {0} does not exist", siteNum);
                    return false;
                }
                XmlElement dir = FindVirtualDir(site, vdir);
                if (dir == null)
                {
                    dir = doc.CreateElement("VirtualDirectory");
                    dir.SetAttribute("Name", vdir);
                    site.AppendChild(dir);
                }
                dir.SetAttribute("Path", physicalPath);
                doc.Save(ConfigFile);
                Log("Created virtual directory " + vdir + " on site " + siteNum);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public bool DeleteVirtualDirectory(int siteNum, string vdir, out string err)
        {
            err = string.Empty;
            try
            {
                XmlDocument doc = Load();
                XmlElement site = FindSite(doc, siteNum);
                XmlElement dir = site == null ? null : FindVirtualDir(site, vdir);
                if (dir == null)
                {
                    err = string.Format("Virtual directory {0} does not exist on site {1}", vdir, siteNum);
                    return false;
                }
                site.RemoveChild(dir);
                doc.Save(ConfigFile);
                Log("Deleted virtual directory " + vdir + " on site " + siteNum);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        private void Log(string message)
        {
            if (m_verbose)
            {
                System.Diagnostics.Trace.WriteLine(message, CATEGORY);
            }
        }

        private static string ConfigFile
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("MEC_STANDINS");
                if (string.IsNullOrEmpty(folder))
                {
                    throw new InvalidOperationException("MEC_STANDINS is not set");
                }
                return System.IO.Path.Combine(folder, "iis.xml");
            }
        }

        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigFile);
            return doc;
        }

        private static XmlElement FindSite(XmlDocument doc, int siteNum)
        {
            foreach (XmlElement site in doc.DocumentElement.SelectNodes("Site"))
            {
                if (site.GetAttribute("Id") == siteNum.ToString())
                {
                    return site;
                }
            }
            return null;
        }

        private static XmlElement FindVirtualDir(XmlElement site, string vdir)
        {
            foreach (XmlElement dir in site.SelectNodes("VirtualDirectory"))
            {
                if (string.Equals(dir.GetAttribute("Name"), vdir, StringComparison.OrdinalIgnoreCase))
                {
                    return dir;
                }
            }
            return null;
        }
    }
}
