// Stand-in for the product's anti-malware configuration database service (reached by .NET remoting
// in the Attendant service). Rules live in an XML file named by the appSettings key "RulesFile":
// <Rules><Rule Uri="Rule://exchenv/exchenv"><Value Name="MODEXCH">5</Value></Rule>...</Rules>
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;
using MEC.ConfigurationServices.Base;

namespace MEC.ConfigurationServices
{
    public interface IRule
    {
        object GetValue(string name);

        void SetValue(string name, object value);

        void Close();
    }

    public class ConfigurationService : MarshalByRefObject
    {
        private const string CATEGORY = "ConfigurationService";
        private static readonly object fileLock = new object();

        public IRule Read(string ruleUri)
        {
            lock (fileLock)
            {
                XmlDocument doc = Load();
                XmlNode node = FindRule(doc, ruleUri);
                if (node == null)
                {
                    throw new ArgumentException(string.Format("Rule not found: {0}", ruleUri));
                }
                Rule rule = new Rule(ruleUri);
                foreach (XmlElement value in node.SelectNodes("Value"))
                {
                    rule.SetValue(value.GetAttribute("Name"), value.InnerText);
                }
                return rule;
            }
        }

        public void Write(IRule rule, bool notify)
        {
            Rule r = (Rule)rule;
            lock (fileLock)
            {
                XmlDocument doc = Load();
                XmlElement node = (XmlElement)FindRule(doc, r.Uri);
                if (node == null)
                {
                    node = doc.CreateElement("Rule");
                    node.SetAttribute("Uri", r.Uri);
                    doc.DocumentElement.AppendChild(node);
                }
                foreach (string name in r.Names)
                {
                    XmlElement value = null;
                    foreach (XmlElement v in node.SelectNodes("Value"))
                    {
                        if (v.GetAttribute("Name") == name)
                        {
                            value = v;
                        }
                    }
                    if (value == null)
                    {
                        value = doc.CreateElement("Value");
                        value.SetAttribute("Name", name);
                        node.AppendChild(value);
                    }
                    value.InnerText = Convert.ToString(r.GetValue(name));
                }
                doc.Save(RulesFile);
            }
            Trace.WriteLine(string.Format("Rule written: {0}", r.Uri), CATEGORY);
        }

        public void UnInit()
        {
            Trace.WriteLine("Configuration service client released", CATEGORY);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string RulesFile
        {
            get
            {
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["RulesFile"]));
            }
        }

        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(RulesFile);
            return doc;
        }

        private static XmlNode FindRule(XmlDocument doc, string ruleUri)
        {
            foreach (XmlElement node in doc.DocumentElement.SelectNodes("Rule"))
            {
                if (string.Equals(node.GetAttribute("Uri"), ruleUri, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
            }
            return null;
        }
    }
}
