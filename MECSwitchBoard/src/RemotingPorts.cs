/*
 * Root object that XmlSerializer maps to RemotingPorts.xml; it holds the port entries and a list
 * of config file paths. Load reads the file from the current working directory and returns a new
 * instance without filling this one, so callers must keep the returned object, as CheckState does.
 * Save overwrites the same file from whatever object it is given.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MECSwitchBoard
{
    [Serializable()]
    public class RemotingPorts
    {
        private const string CATEGORY = "Switchboard";

        // RemotingPorts.xml
        // Node elements
        private List<RemotingPort> portList;
        private List<string> configFileList;

        // Properties

        public List<RemotingPort> PortList
        {
            get
            {
                return portList;
            }

            set
            {
                portList = value;
            }
        }

        public List<string> ConfigFileList
        {
            get
            {
                return configFileList;
            }

            set
            {
                configFileList = value;
            }
        }

        // Class Methods

        /// <summary>
        /// De-serialize RemotingPorts.xml
        /// </summary>
        /// <returns></returns>
        public RemotingPorts Load()
        {
            XmlSerializer s = new XmlSerializer(typeof(RemotingPorts));
            // FileMode.Open throws when the file is missing, and nothing is caught here, so any
            // error reaches the caller.
            using (System.IO.FileStream fs = new System.IO.FileStream("RemotingPorts.xml", System.IO.FileMode.Open))
            {
                return (RemotingPorts)s.Deserialize(fs);
            }
        }

        /// <summary>
        /// Serialize RemotingPorts Class to RemotingPorts.xml
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Boolean Save(Object obj)
        {
            try
            {
                // The serializer is built for RemotingPorts, so passing any other type makes
                // Serialize throw; that is traced and reported as false.
                XmlSerializer s = new XmlSerializer(typeof(RemotingPorts));
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter("RemotingPorts.xml"))
                {
                    s.Serialize(writer, obj);
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Failure whilst saving RemotingPorts.xml: {0}", e.Message), CATEGORY);
                return false;
            }
        }
    }
}
