/*
 * Holds one switchable port entry read from RemotingPorts.xml, and rewrites port numbers inside
 * remoting and application config files. Switch loads an XML config and selects nodes with an
 * XPath query. For each node whose URL, port attribute or value attribute carries the current
 * port, it puts in the target port and saves the file. GetPorts reads the same kinds of nodes to
 * list the distinct positive ports a file uses. Available checks a port against the machine's
 * active TCP listeners and connections, and searches upward from 9030 when the port is taken. The
 * methods share no state with the entry's properties and get everything they need as arguments.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MECSwitchBoard
{
    public class RemotingPort
    {
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// Port and target port start at -1 and the delay at 1. These defaults stay whenever the
        /// matching element is absent from RemotingPorts.xml, because the serializer sets only the
        /// properties it finds.
        /// </summary>
        private int mecPort = -1;
        private string mecFriendlySvcName = string.Empty;
        private string mecSvcName = string.Empty;
        private int targetPort = -1;
        private int delay = 1;
        private string process = string.Empty;
        private RemotingPortState portState;

        // RemotingPorts.xml Node element
        [XmlElement("PORT")]
        public int Port
        {
            get
            {
                return mecPort;
            }

            set
            {
                mecPort = value;
            }
        }

        [XmlElement("NAME")]
        public string Name
        {
            get
            {
                return mecFriendlySvcName;
            }

            set
            {
                mecFriendlySvcName = value;
            }
        }

        [XmlElement("SERVICE")]
        public string Service
        {
            get
            {
                return mecSvcName;
            }

            set
            {
                mecSvcName = value;
            }
        }

        [XmlElement("DELAY")]
        public int Delay
        {
            get
            {
                return delay;
            }

            set
            {
                delay = value;
            }
        }

        [XmlElement("PROCESS")]
        public string Process
        {
            get
            {
                return process;
            }

            set
            {
                process = value;
            }
        }

        /// <summary>
        /// Has no XmlElement attribute, so the serializer reads and writes it as an element named
        /// TargetPort. Switch does not read it; it takes its target port as a parameter instead.
        /// </summary>
        public int TargetPort
        {
            get
            {
                return targetPort;
            }

            set
            {
                targetPort = value;
            }
        }

        /// <summary>
        /// Serialized under the element name PortState. CheckState in RemotingPortsCheck sets it to
        /// the outcome of the service and TCP table check.
        /// </summary>
        public RemotingPortState PortState
        {
            get
            {
                return portState;
            }

            set
            {
                portState = value;
            }
        }

        /// <summary>
        /// Switch port in xml file
        /// </summary>
        /// <param name="configFile">Full path to configuration file</param>
        /// <param name="xPath">XPath rule for config file section</param>
        /// <param name="attribute">Attribute to check against</param>
        /// <param name="currentPort">Current Port number</param>
        /// <param name="targetPort">Port number to switch to</param>
        /// <param name="reqNameSpace">Requires files namespace</param>
        /// <returns>True if port changed otherwise false</returns>
        internal Boolean Switch(string configFile, string xPath, string attribute, int currentPort, int targetPort, Boolean reqNameSpace)
        {
            // Any failure (a missing file, malformed XML, an unparsable URL or a non-numeric port)
            // is traced and rethrown. So the method returns only when no exception escapes, and it
            // then yields true whether or not any node matched.
            try
            {
                XmlDocument doc = new XmlDocument();
                // Setting XmlResolver to null stops Load from fetching any external DTD or entity
                // that the config file references.
                doc.XmlResolver = null;
                doc.Load(configFile);

                XmlNodeList nodeList = null;

                // Files with a default namespace, such as the component settings matched by
                // COMPONENT_URL, need the document element's namespace bound to the prefix xns. A
                // query using that prefix cannot be evaluated without the binding.
                if (reqNameSpace == true)
                {
                    XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
                    nsMgr.AddNamespace("xns", doc.DocumentElement.NamespaceURI);
                    nodeList = doc.SelectNodes(xPath, nsMgr);
                }
                else
                {
                    nodeList = doc.SelectNodes(xPath);
                }

                // The cast in foreach assumes the XPath selects only elements. Each match goes to
                // the branch chosen by the attribute name, which is compared case-sensitively
                // here.
                foreach (XmlElement elem in nodeList)
                {
                    if (String.Compare(attribute, RemotingPortXPathAttributes.URL) == 0)
                    {
                        // Attribute
                        if (elem.HasAttributes == true)
                        {
                            Uri uri = new System.Uri(elem.GetAttribute(attribute));
                            Int32 port = uri.Port;
                            if (port == currentPort)
                            {
                                UriBuilder builder = new UriBuilder(uri);
                                builder.Port = targetPort;
                                elem.RemoveAttribute(attribute);
                                elem.SetAttribute(attribute, builder.ToString());
                                // The document is saved after each change. A file with several
                                // matching nodes is therefore written once per match, and changes
                                // saved before a later failure remain on disk.
                                doc.Save(configFile);

                                Trace.WriteLine(String.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                            }
                        }
                        else // InnerText
                        {
                            // Element text is used for nodes that have no attributes, such as the
                            // URL elements selected by COMPONENT_URL.
                            Uri uri = new System.Uri(elem.InnerText);
                            Int32 port = uri.Port;
                            if (port == currentPort)
                            {
                                UriBuilder builder = new UriBuilder(uri);
                                builder.Port = targetPort;
                                elem.InnerText = builder.ToString();
                                doc.Save(configFile);

                                Trace.WriteLine(String.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                            }
                        }
                    }
                    else if (String.Compare(attribute, RemotingPortXPathAttributes.PORT) == 0)
                    {
                        // The port attribute must hold a plain integer. If the attribute is
                        // missing, GetAttribute gives an empty string; that, or any non-numeric
                        // value, makes Convert.ToInt32 throw, and the whole switch stops.
                        Int32 port = System.Convert.ToInt32(elem.GetAttribute(attribute));
                        if (port == currentPort)
                        {
                            elem.RemoveAttribute(attribute);
                            elem.SetAttribute(attribute, targetPort.ToString());
                            doc.Save(configFile);

                            Trace.WriteLine(String.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                        }
                    }
                    else if (String.Compare(attribute, RemotingPortXPathAttributes.VALUE) == 0)
                    {
                        // Values under appSettings need not be URIs. A parse failure is swallowed
                        // and port stays -1, so the entry is left unchanged for any positive
                        // current port.
                        Uri uri = null;
                        Int32 port = -1;
                        try
                        {
                            uri = new System.Uri(elem.GetAttribute(attribute));
                            port = uri.Port;
                        }
                        catch { }
                            
                        if (port == currentPort)
                        {
                            UriBuilder builder = new UriBuilder(uri);
                            builder.Port = targetPort;
                            elem.RemoveAttribute(attribute);
                            elem.SetAttribute(attribute, builder.ToString());
                            doc.Save(configFile);

                            Trace.WriteLine(String.Format("Remoting port switch from: {0} to {1} in file {2}", port, targetPort, configFile), CATEGORY);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst setting remoting port for config file: {0} with exception {1}", configFile, e.Message), CATEGORY);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Extract port number(s) in xml config file
        /// </summary>
        /// <param name="configFile">Full path to configuration file</param>
        /// <param name="xPath">XPath rule for config file section</param>
        /// <param name="attribute">Attribute to look for port number against</param>
        /// <returns>List of port numbers</returns>
        internal List<Int32> GetPorts(string configFile, string xPath, string attribute)
        {
            // Collects distinct ports in the order first seen and keeps only values above zero. A
            // URI with no explicit port, on a scheme without a default port, gives -1 and is
            // dropped. Unlike Switch, it selects without a namespace manager, compares attribute
            // names case-insensitively and has no value branch, so any other attribute name yields
            // an empty list. Any exception is traced and the result is null, so callers must test
            // for null as well as for an empty list.
            try
            {
                List<Int32> portList = new List<Int32>();

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.Load(configFile);

                System.Xml.XmlNodeList nl = doc.SelectNodes(xPath);
                foreach (System.Xml.XmlElement elem in nl)
                {
                    if (String.Compare(attribute, RemotingPortXPathAttributes.URL, true) == 0)
                    {
                        // As in Switch, a node with attributes is read from the named attribute
                        // and a node without them is read from its text.
                        Uri uri = new System.Uri(elem.HasAttributes ? elem.GetAttribute(attribute) : elem.InnerText);
                        if (!portList.Contains(uri.Port) && uri.Port > 0)
                            portList.Add(uri.Port);
                    }
                    else if (String.Compare(attribute, RemotingPortXPathAttributes.PORT, true) == 0)
                    {
                        Int32 port = System.Convert.ToInt32(elem.GetAttribute(attribute));
                        if (!portList.Contains(port) && port > 0)
                            portList.Add(port);
                    }
                }

                return portList;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst extracting remoting ports for config file: {0} with exception {1}",
                                                configFile,
                                                e.Message),
                                CATEGORY);
                return null;
            }
        }

        /// <summary>
        /// Attempt to find an available port.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        internal Int32 Available(int port)
        {
            // Returns the requested port when no active TCP listener or connection uses it.
            // Otherwise it returns the first free port from 9030 up to 65534, or -1 if none is
            // free. A request outside 1 to 65535 returns -1 without querying the network stack.
            // Only TCP is checked, and the result is a snapshot that another process could take
            // before the caller binds the port.
            bool isAvailable = true;
            int iSearchStart = 9030;

            // Validate port number
            if (port > 0 && port <= 65535)
            {
                System.Net.NetworkInformation.IPGlobalProperties ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();

                // list of unique ports
                HashSet<Int32> portList = new HashSet<Int32>();

                // Listening sockets and the local side of active connections are merged into one
                // set, so each port counts once.
                System.Net.IPEndPoint[] tcpEndPoints = ipGlobalProperties.GetActiveTcpListeners();
                for (int i = 0; i < tcpEndPoints.Length; i++)
                {
                    if (!portList.Contains(tcpEndPoints[i].Port))
                        portList.Add(tcpEndPoints[i].Port);
                }
                // cleanup array
                tcpEndPoints = null;

                System.Net.NetworkInformation.TcpConnectionInformation[] tcpConnections = ipGlobalProperties.GetActiveTcpConnections();
                for (int i = 0; i < tcpConnections.Length; i++)
                {
                    if (!portList.Contains(tcpConnections[i].LocalEndPoint.Port))
                        portList.Add(tcpConnections[i].LocalEndPoint.Port);
                }
                // cleanup array
                tcpConnections = null;

                // If the machine reports no listeners or connections at all, the set is empty and
                // this branch is skipped. The method then returns -1 even for a valid port.
                if (portList.Count > 0)
                {
                    foreach (Int32 p in portList)
                    {
                        // if port used set isAvailable to false
                        if (p == port)
                        {
                            isAvailable = false;
                            break;
                        }
                    }

                    // Return port its available
                    if (isAvailable == true)
                    {
                        Trace.WriteLine(String.Format("Port: {0} is available", port), CATEGORY);
                        return port;
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Port: {0} is in use", port), CATEGORY);

                        // Search for a port not in use
                        // From 9030
                        if (isAvailable == false)
                        {
                            // Example: a request for 9000 when 9000, 9030 and 9031 are in the set
                            // traces each try and returns 9032. The search does not depend on the
                            // requested value, so it starts at 9030 even for a request above that.
                            for (int i = iSearchStart; i < 65535; i++)
                            {
                                isAvailable = true;
                                Trace.WriteLine(String.Format("Trying port: {0}", i), CATEGORY);

                                foreach (Int32 p in portList)
                                {
                                    // if port used set isAvailable to false
                                    if (p == i)
                                    {
                                        isAvailable = false;
                                        break;
                                    }
                                }

                                // Good we can use it
                                if (isAvailable)
                                {
                                    iSearchStart = i;
                                    Trace.WriteLine(String.Format("Found free Port: {0}", iSearchStart), CATEGORY);
                                    return iSearchStart;
                                }
                            }
                        }
                    }
                }
            }

            // Otherwise tell caller something isn't right
            return -1;
        }
    }
}
