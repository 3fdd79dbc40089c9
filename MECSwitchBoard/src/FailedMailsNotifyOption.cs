/*
 * Reads and writes the Enabled attribute of one plugin entry in an XML settings file, the entry
 * whose Path child names the failed-mails DLL. Both methods reload the file at ASettingsFilePath
 * on every call, so that property must be set first. Both scan the children of the document's
 * second top-level node in the same way.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;

namespace MECSwitchBoard
{
    public class FailedMailsNotifyOption
    {
        private string aSettingsFilePath = string.Empty;
        const string pluginName = @"bin\MEC.FailedMailsNotify.dll";

        public bool SetOption(bool isFailedMailNotifierEnabled)
        {
            var xdoc = new XmlDocument();
            xdoc.Load(this.ASettingsFilePath);

            // An element counts as a match when its first or second child node is named Path and
            // that node's text equals pluginName, compared ignoring case.
            foreach (XmlNode pluginNode in xdoc.ChildNodes[1])
            {
                XmlNode node = null;
                if (pluginNode.NodeType == XmlNodeType.Element && pluginNode.ChildNodes[0].Name == "Path")
                    node = pluginNode.ChildNodes[0];
                else if (pluginNode.NodeType == XmlNodeType.Element && pluginNode.ChildNodes[1].Name == "Path")
                    node = pluginNode.ChildNodes[1];
                if (node != null && String.Compare(node.InnerText, pluginName, true) == 0)
                {
                    // Writes lowercase "true" or "false" and saves at once. If no entry matches,
                    // the method returns false and the file is not written.
                    pluginNode.Attributes["Enabled"].InnerText = isFailedMailNotifierEnabled.ToString().ToLower();
                    xdoc.Save(this.ASettingsFilePath);
                    return true;
                }

            }
            return false;
        }

        public bool GetOption()
        {
            var xdoc = new XmlDocument();
            xdoc.Load(this.ASettingsFilePath);

            foreach (XmlNode pluginNode in xdoc.ChildNodes[1])
            {
                XmlNode node = null;
                if (pluginNode.NodeType == XmlNodeType.Element && pluginNode.ChildNodes[0].Name == "Path")
                    node = pluginNode.ChildNodes[0];
                else if (pluginNode.NodeType == XmlNodeType.Element && pluginNode.ChildNodes[1].Name == "Path")
                    node = pluginNode.ChildNodes[1];
                if (node != null && String.Compare(node.InnerText, pluginName, true) == 0)
                {
                    return Convert.ToBoolean(pluginNode.Attributes["Enabled"].InnerText);
                }

            }
            return false;
        }

        public string ASettingsFilePath
        {
            get { return aSettingsFilePath; }
            set { aSettingsFilePath = value; }
        }
    }
}
