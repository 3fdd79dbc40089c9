// Stand-in for Windows PowerShell with the Exchange management snap-ins (System.Management.Automation).
// The snap-ins known are listed, one a line, in snapins.txt and the transport agents in transport-agents.xml,
// both in the stand-ins' folder named by the environment variable MEC_STANDINS:
// <TransportAgents><TransportAgent Identity="..." Enabled="true"/></TransportAgents>
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PSSnapInInfo
    {
        internal PSSnapInInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class PSSnapInException : Exception
    {
        internal PSSnapInException(string message)
            : base(message)
        {
        }
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class PSMemberInfoCollection
    {
        private readonly Dictionary<string, PSPropertyInfo> m_properties = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        internal void Add(PSPropertyInfo property)
        {
            m_properties[property.Name] = property;
        }

        public PSPropertyInfo this[string name]
        {
            get
            {
                PSPropertyInfo p;
                return m_properties.TryGetValue(name, out p) ? p : null;
            }
        }
    }

    public class PSObject
    {
        private readonly PSMemberInfoCollection m_properties = new PSMemberInfoCollection();

        public PSMemberInfoCollection Properties
        {
            get { return m_properties; }
        }
    }
}
