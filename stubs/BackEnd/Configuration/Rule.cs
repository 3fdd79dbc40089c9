// Stand-in for the product's configuration rule (values of one rule of the configuration database),
// passed by value between the SwitchBoard and the configuration service stand-in.
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices.Base
{
    [Serializable]
    public class Rule : IRule
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Rule(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }

        public IEnumerable<string> Names
        {
            get { return m_values.Keys; }
        }

        public object GetValue(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, object value)
        {
            m_values[name] = value;
        }

        public void Close()
        {
            m_values.Clear();
        }
    }
}
