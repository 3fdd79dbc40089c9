// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController), which
// Mono does not implement. The services are listed in services.xml in the stand-ins' folder named by the
// environment variable MEC_STANDINS:
// <Services><Service Name="" DisplayName="" Command="" Arguments="" CanStop="true"><DependentService>name</DependentService></Service></Services>
// Start runs Command with Arguments and records the process id in <MEC_STANDINS>/run/<Name>.pid;
// the service is StartPending until it deletes <Name>.starting there (its path is handed over in the
// environment variable MEC_SERVICE_STARTING_FILE), then Running while that process lives; Stop ends it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private string m_serviceName;

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName
        {
            get { return m_serviceName; }
            set
            {
                // .NET's ServiceController only finds out a service is missing when it is first
                // used. Here, setting the name loads services.xml and throws
                // InvalidOperationException at once for an unknown service.
                Entry(value);
                m_serviceName = value;
            }
        }

        public string DisplayName
        {
            get { return Entry(m_serviceName).GetAttribute("DisplayName"); }
        }

        public bool CanStop
        {
            get { return Entry(m_serviceName).GetAttribute("CanStop") != "false" && Status == ServiceControllerStatus.Running; }
        }

        public ServiceController[] DependentServices
        {
            get
            {
                List<ServiceController> list = new List<ServiceController>();
                foreach (XmlNode node in Entry(m_serviceName).SelectNodes("DependentService"))
                {
                    list.Add(new ServiceController(node.InnerText.Trim()));
                }
                return list.ToArray();
            }
        }

        public ServiceControllerStatus Status
        {
            // Read afresh on every call, where .NET caches the status until Refresh is called.
            get
            {
                Entry(m_serviceName);
                if (RunningProcess() == null)
                {
                    return ServiceControllerStatus.Stopped;
                }
                return File.Exists(StartingFile) ? ServiceControllerStatus.StartPending : ServiceControllerStatus.Running;
            }
        }

        public void Start()
        {
            if (RunningProcess() != null)
            {
                throw new InvalidOperationException(string.Format("Service {0} is already running", m_serviceName));
            }
            XmlElement entry = Entry(m_serviceName);
            ProcessStartInfo psi = new ProcessStartInfo(entry.GetAttribute("Command"), entry.GetAttribute("Arguments"));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Path.GetDirectoryName(entry.GetAttribute("Command"));
            psi.EnvironmentVariables["MEC_SERVICE_STARTING_FILE"] = StartingFile;
            Directory.CreateDirectory(RunFolder);
            File.WriteAllText(StartingFile, string.Empty);
            using (Process p = Process.Start(psi))
            {
                File.WriteAllText(PidFile, p.Id.ToString());
            }
        }

        public void Stop()
        {
            // .NET first stops running dependent services, then sends a stop request and returns.
            // This stub kills only this service's process and waits up to 30 seconds for it to
            // exit.
            Process p = RunningProcess();
            if (p == null)
            {
                throw new InvalidOperationException(string.Format("Service {0} is not running", m_serviceName));
            }
            using (p)
            {
                p.Kill();
                p.WaitForExit(30000);
            }
            File.Delete(PidFile);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    // This is System.TimeoutException, where .NET throws
                    // System.ServiceProcess.TimeoutException.
                    throw new System.TimeoutException(string.Format("Service {0} did not reach {1}", m_serviceName, desiredStatus));
                }
                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private static string Table
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("MEC_STANDINS");
                if (string.IsNullOrEmpty(folder))
                {
                    throw new InvalidOperationException("MEC_STANDINS is not set");
                }
                return Path.Combine(folder, "services.xml");
            }
        }

        private static string RunFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(Table), "run"); }
        }

        private string PidFile
        {
            get { return Path.Combine(RunFolder, m_serviceName + ".pid"); }
        }

        private string StartingFile
        {
            get { return Path.Combine(RunFolder, m_serviceName + ".starting"); }
        }

        private static XmlElement Entry(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Table);
            foreach (XmlElement node in doc.DocumentElement.SelectNodes("Service"))
            {
                if (string.Equals(node.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
            }
            throw new InvalidOperationException(string.Format("Service {0} was not found on this computer", name));
        }

        private Process RunningProcess()
        {
            if (!File.Exists(PidFile))
            {
                return null;
            }
            try
            {
                Process p = Process.GetProcessById(int.Parse(File.ReadAllText(PidFile).Trim()));
                if (!p.HasExited && p.ProcessName == Path.GetFileName(Entry(m_serviceName).GetAttribute("Command")))
                {
                    return p;
                }
                p.Dispose();
            }
            catch (ArgumentException)
            {
            }
            return null;
        }
    }
}
