/*
 * Wraps ServiceController and process lookups for the services named in Services.xml. The
 * constructor loads the three service-name lists from that file. When passed false it keeps empty
 * lists instead, which is how RemotingPortsCheck uses it, only to start services and find process
 * ids. StartService and StopService wait up to 300 seconds for the target status and trace any
 * exception before returning false. GetServiceDisplayName and GetServiceProcessID likewise return
 * a fallback value instead of throwing.
 */
using System;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MECSwitchBoard
{
    public class ServicesHelper
    {
        private const string CATEGORY = "Switchboard";                // Log Category

        /// <summary>
        /// Both counts stay 0 unless the constructor loads Services.xml.
        /// </summary>
        private Int32 TotalMECServices = 0;          // Total 
        private Int32 TotalMECManagedServices = 0;   // MEC related services configurable by MECC
        
        // Service lists
        private String[] m_saMECServices = new String[]{};
        /// <summary>
        /// Start as empty arrays so the list properties are non-null when the constructor is passed
        /// false.
        /// </summary>
        private String[] m_saMECManagedServices = new String[]{};
        private String[] m_saExchServices = new String[] { };

        /// <summary>
        /// Service Helper: based on a list of MEC services loaded from Services.xml
        /// http://technet.microsoft.com/en-us/library/d83edc1b-5d20-4fc4-befa-af187a4e4034.aspx
        /// </summary>
        public ServicesHelper(Boolean load)
        {
            Services services = new Services();
            // Services.xml is read from the current working directory. It must contain both the
            // MECServices and MECManagedServices lists, because their lengths are read directly. A
            // missing file or malformed content throws out of the constructor.
            if (load)
            {
                XmlSerializer s = new XmlSerializer(typeof(Services));
                using (System.IO.FileStream fs = new System.IO.FileStream("Services.xml", System.IO.FileMode.Open))
                {
                    services = (Services)s.Deserialize(fs);
                    m_saMECServices = services.MECServices;
                    m_saMECManagedServices = services.MECManagedServices;
                    m_saExchServices = services.ExchServices;
                }

                TotalMECServices = m_saMECServices.Length;
                TotalMECManagedServices = m_saMECManagedServices.Length;
            }
        }

        /// <summary>
        /// Get total Number of MEC Services
        /// </summary>
        public Int32 MECServicesCount
        {
            get
            {
                return TotalMECServices;
            }
        }

        /// <summary>
        /// Get total mec managed services where remote configuration may be required.
        /// </summary>
        public Int32 MECManagedServicesCount
        {
            get
            {
                return TotalMECManagedServices;
            }
        }

        /// <summary>
        /// Get Service Names for OC services
        /// NET Service Names.
        /// </summary>
        public String[] MECServices
        {
            get
            {
                return m_saMECServices;
            }
        }

        /// <summary>
        /// Get Service names for MEC Managed Services
        /// .NET Service Names.
        /// </summary>
        public String[] MECManagedServices
        {
            get
            {
                return m_saMECManagedServices;
            }
        }

        /// <summary>
        /// Get Exchange services that MEC components depend on.
        /// </summary>
        public String[] ExchServices
        {
            get
            {
                return m_saExchServices;
            }
        }

        /// <summary>
        /// Get a Service Display Name based on a Service Name
        /// </summary>
        /// <param name="sServiceName"></param>
        /// <returns></returns>
        public String GetServiceDisplayName(String sServiceName)
        {
            ServiceController service = null;
            String sDisplayName = String.Empty;
            try
            {
                Trace.WriteLine(String.Format("Requesting to get Service Display Name for {0}", sServiceName), CATEGORY);
                using (service = new ServiceController())
                {
                    service.ServiceName = sServiceName;
                    // DisplayName queries the service control manager and throws for a name that
                    // is not installed. That path ends in the empty-string result below.
                    sDisplayName = service.DisplayName;
                }
                return sDisplayName;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Failue during get Service Display Name for Service {0} with error {1}", sServiceName, e.Message), CATEGORY);

                if (service != null)
                {
                    service.Close();
                }
                return String.Empty;
            }
        }

        public Int32 GetServiceProcessID(String processName)
        {
            Int32 processId = -1;

            try
            {
                // Get all instances of the named process running on the local computer.
                // This will return an array of Process's - an array is returned, because
                // you can have multiple instances of a program running
                Process[] processes = Process.GetProcessesByName(processName);
                // processName is the executable name without its extension. With several
                // instances, the first element of the array wins, and the array order is not
                // defined, so the id may belong to any of them. A result of -1 means no process
                // had that name.
                if (processes.Length > 0)
                {
                    processId = processes[0].Id;
                }

                return processId;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Failue during Get Service ProcessID of {0} with error {1}", processName, e.Message), CATEGORY);
                return processId;
            }
        }

        public Boolean StopService(String sServiceName)
        {
            ServiceController service = null;
            
            try
            {
                Trace.WriteLine(String.Format("Requesting to stop Service {0}", sServiceName), CATEGORY);
                using (service = new ServiceController())
                {
                    service.ServiceName = sServiceName;

                    // A service that refuses stop requests, or is already stopped, still yields
                    // true. Only an exception, such as for a missing service or a wait timeout,
                    // gives false.
                    if (service.CanStop)
                    {
                        // Only stop service if not already stopped/stopping
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            Trace.WriteLine(String.Format("Stopping Service {0}", sServiceName), CATEGORY);
                            service.Stop();
                            // new TimeSpan(0, 0, 300) is 300 seconds. If the service is not
                            // Stopped by then, WaitForStatus throws a timeout exception and the
                            // method returns false.
                            service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 300));
                            Trace.WriteLine(String.Format("Successfully stopped Service {0}", sServiceName), CATEGORY);
                        }
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Service {0} cannot be stopped!", sServiceName), CATEGORY);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Failue during Stop Service {0} with error {1}", sServiceName, e.Message), CATEGORY);

                if (service != null)
                {
                    service.Close();
                }
                return false;
            }
        }

        public Boolean StartService(String sServiceName)
        {
            ServiceController service = null;
            try
            {
                Trace.WriteLine(String.Format("Requesting to start Service {0}", sServiceName), CATEGORY);
                using (service = new ServiceController())
                {
                    service.ServiceName = sServiceName;
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        Trace.WriteLine(String.Format("Starting Service {0}", sServiceName), CATEGORY);
                        // A service already in StartPending skips Start and is only waited for.
                        // Every other non-running state gets a Start request first, then the same
                        // 300-second wait.
                        if (service.Status != ServiceControllerStatus.StartPending)
                            service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 300));
                        Trace.WriteLine(String.Format("Successfully started Service {0}", sServiceName), CATEGORY);
                    }
                }

                // Also true when the service was already running, so true means the service is
                // running, not that this call started it.
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Failue during Start Service {0} with error {1}", sServiceName, e.Message), CATEGORY);

                if (service != null)
                {
                    service.Close();
                }
                return false;
            }
        }

    }
}
