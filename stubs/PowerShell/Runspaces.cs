// Stand-in for Windows PowerShell runspaces (System.Management.Automation.Runspaces) running the
// Exchange transport agent cmdlets against transport-agents.xml; the snap-ins are those listed in
// snapins.txt; both files are in the stand-ins' folder named by the environment variable MEC_STANDINS.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        private readonly List<string> m_snapIns = new List<string>();

        private RunspaceConfiguration()
        {
        }

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            string file = Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS") ?? string.Empty, "snapins.txt");
            if (!File.Exists(file))
            {
                warning = new PSSnapInException(string.Format("No snap-ins are registered ({0})", file));
                return null;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                if (string.Equals(line.Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    m_snapIns.Add(name);
                    return new PSSnapInInfo(name);
                }
            }
            warning = new PSSnapInException(string.Format("The Windows PowerShell snap-in '{0}' is not installed on this computer.", name));
            return null;
        }

        internal bool HasExchangeSnapIn
        {
            get { return m_snapIns.Count > 0; }
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration configuration)
        {
            return new Runspace(configuration);
        }
    }

    public class Runspace : IDisposable
    {
        private readonly RunspaceConfiguration m_configuration;
        private bool m_open;

        internal Runspace(RunspaceConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public void Open()
        {
            m_open = true;
        }

        public Pipeline CreatePipeline()
        {
            if (!m_open)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }
            return new Pipeline(m_configuration);
        }

        public void Dispose()
        {
            m_open = false;
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
        }

        internal Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        public string CommandText { get; private set; }

        public bool IsScript { get; private set; }
    }

    public class CommandCollection : Collection<Command>
    {
        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents, true));
        }
    }

    public class Pipeline
    {
        private static readonly Regex AgentCmdlet = new Regex("^(Enable|Disable)-TransportAgent\\s+-Identity\\s+\"?([^\"\\s]+)\"?", RegexOptions.IgnoreCase);
        private readonly RunspaceConfiguration m_configuration;
        private readonly CommandCollection m_commands = new CommandCollection();

        internal Pipeline(RunspaceConfiguration configuration)
        {
            m_configuration = configuration;
        }

        public CommandCollection Commands
        {
            get { return m_commands; }
        }

        /// <summary>
        /// PowerShell takes the whole text of a Command built from a name as the command name, and
        /// a pipeline there can be invoked only once. This stub instead reads the cmdlet's
        /// parameters out of the text whether or not it was added as a script, and it can be
        /// invoked again.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            foreach (Command command in m_commands)
            {
                string text = command.CommandText.Trim();
                if (!m_configuration.HasExchangeSnapIn)
                {
                    throw new CommandNotFoundException(text);
                }
                if (string.Equals(text, "Get-TransportAgent", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlElement agent in LoadAgents().DocumentElement.SelectNodes("TransportAgent"))
                    {
                        PSObject o = new PSObject();
                        o.Properties.Add(new PSPropertyInfo("Identity", agent.GetAttribute("Identity")));
                        o.Properties.Add(new PSPropertyInfo("Enabled", bool.Parse(agent.GetAttribute("Enabled"))));
                        output.Add(o);
                    }
                    continue;
                }
                Match m = AgentCmdlet.Match(text);
                if (!m.Success)
                {
                    throw new CommandNotFoundException(text);
                }
                XmlDocument doc = LoadAgents();
                XmlElement found = null;
                foreach (XmlElement agent in doc.DocumentElement.SelectNodes("TransportAgent"))
                {
                    if (string.Equals(agent.GetAttribute("Identity"), m.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        found = agent;
                    }
                }
                if (found == null)
                {
                    throw new InvalidOperationException(string.Format("Transport agent \"{0}\" isn't found.", m.Groups[2].Value));
                }
                found.SetAttribute("Enabled", string.Equals(m.Groups[1].Value, "Enable", StringComparison.OrdinalIgnoreCase) ? "true" : "false");
                doc.Save(AgentsFile);
            }
            return output;
        }

        private static string AgentsFile
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("MEC_STANDINS"), "transport-agents.xml"); }
        }

        private static XmlDocument LoadAgents()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(AgentsFile);
            return doc;
        }
    }

    /// <summary>
    /// Derives directly from Exception, while PowerShell's CommandNotFoundException derives from
    /// RuntimeException, so a catch of RuntimeException does not see this one.
    /// </summary>
    public class CommandNotFoundException : Exception
    {
        public CommandNotFoundException(string command)
            : base(string.Format("The term '{0}' is not recognized as the name of a cmdlet.", command))
        {
        }
    }
}
