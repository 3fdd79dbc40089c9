using System;
using System.Diagnostics;
using System.Xml;

namespace MEC
{
    /// <summary>
    /// Connects to the remoting object serving a contract. The URL of each component is read,
    /// on every call, from MEC.Services.config in the working folder:
    /// RemotingClientSettings/Component (Type, URL) in the document's own namespace.
    /// </summary>
    public class RemotingActivator
    {
        private const string CATEGORY = "Remoting";
        private const string SERVICES_CONFIG = "MEC.Services.config";

        public object GetObject(Type type)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(SERVICES_CONFIG);
                XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
                nsMgr.AddNamespace("xns", doc.DocumentElement.NamespaceURI);
                foreach (XmlNode component in doc.SelectNodes("xns:RemotingClientSettings/xns:Component", nsMgr))
                {
                    XmlNode typeNode = component.SelectSingleNode("xns:Type", nsMgr);
                    XmlNode urlNode = component.SelectSingleNode("xns:URL", nsMgr);
                    if (typeNode != null && urlNode != null && typeNode.InnerText.Trim() == type.FullName)
                    {
                        return Activator.GetObject(type, urlNode.InnerText.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Failed to read {0}: {1}", SERVICES_CONFIG, ex.Message), CATEGORY);
                throw;
            }
            throw new InvalidOperationException(string.Format("No component for {0} in {1}", type.FullName, SERVICES_CONFIG));
        }
    }
}
