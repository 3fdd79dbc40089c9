/*
 * Determines, for each port entry in RemotingPorts.xml, whether its Windows service is running and
 * whether the port is held by that service's process. The constructor takes a TCP table snapshot.
 * CheckState then loads the entries, starts any stopped service and refreshes the snapshot after
 * each start. It records a RemotingPortState on each entry by matching the port and process id
 * against the table. The other properties expose entries 0, 1 and 2 as Backend, Attendant and
 * AVUpdater, and they work only after CheckState has loaded the list.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace MECSwitchBoard
{
    internal class RemotingPortsCheck
    {
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// Kept between checks because building it is slow. CheckState rebuilds it only after
        /// starting a service, since that is when new listeners can appear.
        /// </summary>
        private TcpTable tcpTable;
        private String[] portCheckServices = new String[]{};
        /// <summary>
        /// Replaced by the object that Load returns in CheckState; until then its PortList is null.
        /// </summary>
        private RemotingPorts mecRemotingPorts = new RemotingPorts();

        internal RemotingPortsCheck()
        {
            // Over 1000 records get a snapshot
            // Maintain a snapshot, calling GetExtendedTcpTable is slow!
            tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);
        }

        /// <summary>
        /// Process port mapping against TCP Port Table to determine Remoting Port State
        /// This assumes it's Port Mapping position didn't change in the underlying datacontract
        /// </summary>
        /// <returns></returns>
        internal Boolean CheckState()
        {
            // An entry whose service cannot be started is marked ServiceFail and skipped. Any
            // exception, including one for a service name not installed on the machine, ends the
            // whole check with false and leaves CheckStateCompleted unchanged. Entries not yet
            // reached keep the state they were loaded with.
            try
            {
                // Load port mapping
                mecRemotingPorts = mecRemotingPorts.Load();

                // Built without loading Services.xml, since only StartService and
                // GetServiceProcessID are used here.
                ServicesHelper svc = new ServicesHelper(false);

                for (Int32 i = 0; i < mecRemotingPorts.PortList.Count; i++)
                {
                    String sServiceName = mecRemotingPorts.PortList[i].Service;
                    Int32 iPort = mecRemotingPorts.PortList[i].Port;

                    using (ServiceController sc = new ServiceController(sServiceName))
                    {
                        // Service(s) not running, start service so we can check port usage
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            if (!svc.StartService(sc.ServiceName))
                            {
                                // Fail, unable to start service
                                mecRemotingPorts.PortList[i].PortState = RemotingPortState.ServiceFail;
                                continue;
                            }
                            else
                            {
                                // Update TCP Table
                                tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);
                            }
                        }

                        // Ownership is judged by the named process, not by the service. If no
                        // process has that name the id is -1, and any row on the port then counts
                        // as another process.
                        Int32 iProcessId = svc.GetServiceProcessID(mecRemotingPorts.PortList[i].Process);
                        mecRemotingPorts.PortList[i].PortState = CheckPortFromTcpTable(iPort, iProcessId);
                    }
                }

                // Set only on this success path, so callers can tell a finished check from one
                // that threw.
                CheckStateCompleted = true;
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst performing Remoting Ports State Check - CheckState(): {0}", e.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Check specific port against the TCP Port Table, checking ProcessId
        /// Http ProcessId: 4 i.e. System
        /// </summary>
        /// <param name="port"></param>
        /// <param name="processId"></param>
        /// <returns></returns>
        private RemotingPortState CheckPortFromTcpTable(Int32 port, Int32 processId)
        {
            // The first table row whose local port matches decides the result: the same process id
            // gives ServiceRunPortConn and any other gives ServiceRunPortInUse. No matching row
            // gives ServiceRunPortFree. Looking up the other process's name throws if that process
            // has exited since the snapshot; this is caught and reported as ServiceRunPortFail.
            try
            {
                foreach (TcpRow tcp in this.tcpTable)
                {
                    // Found port
                    if (tcp.LocalEndPoint.Port == port)
                    {
                        // Port being used by Service (Good)
                        if (tcp.ProcessId == processId)
                        {
                            return RemotingPortState.ServiceRunPortConn;
                        }
                        else
                        {
                            using (System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(tcp.ProcessId))
                            {
                                // Port being used by other Service/process
                                Trace.WriteLine(String.Format("Warning: The Remoting Port: [{0}] is being used by Process ID: [{1}] Process [{2}]", port, tcp.ProcessId, p.ProcessName), CATEGORY);
                                return RemotingPortState.ServiceRunPortInUse;
                            }
                        }
                    }
                }
                // Service running on port
                return RemotingPortState.ServiceRunPortFree;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Error: Error whilst performing check of Port From Tcp Table - CheckPortFromTcpTable(): {0}", e.Message), CATEGORY);
                return RemotingPortState.ServiceRunPortFail;
            }
        }

        internal RemotingPorts RemotingPortsList
        {
            get
            {
                return mecRemotingPorts;
            }
        }

        /// <summary>
        /// These accessors depend on the entry order in RemotingPorts.xml: index 0 is the backend,
        /// 1 the attendant and 2 the AV updater. A file with fewer than three entries makes them
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        internal RemotingPortState PortStateBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].PortState;
            }
        }

        internal RemotingPortState PortStateAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].PortState;
            }
        }

        internal RemotingPortState PortStateAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].PortState;
            }
        }

        /// <summary>
        /// The setters change only the in-memory entry; RemotingPorts.Save must be called to
        /// persist the change.
        /// </summary>
        internal Int32 PortBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].Port;
            }

            set
            {
                mecRemotingPorts.PortList[0].Port = value;
            }
        }

        internal Int32 PortAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].Port;
            }

            set
            {
                mecRemotingPorts.PortList[1].Port = value;
            }
        }

        internal Int32 PortAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].Port;
            }

            set
            {
                mecRemotingPorts.PortList[2].Port = value;
            }
        }

        internal Int32 PortTargetBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].TargetPort;
            }

            set
            {
                mecRemotingPorts.PortList[0].TargetPort = value;
            }
        }

        internal Int32 PortTargetAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].TargetPort;
            }

            set
            {
                mecRemotingPorts.PortList[1].TargetPort = value;
            }
        }

        internal Int32 PortTargetAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].TargetPort;
            }

            set
            {
                mecRemotingPorts.PortList[2].TargetPort = value;
            }
        }

        internal String ServiceBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].Service;
            }
        }

        internal String ServiceAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].Service;
            }
        }

        internal String ServiceAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].Service;
            }
        }

        internal String ServiceNameBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].Name;
            }
        }

        internal String ServiceNameAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].Name;
            }
        }

        internal String ServiceNameAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].Name;
            }
        }

        internal Int32 DelayBackend
        {
            get
            {
                return mecRemotingPorts.PortList[0].Delay;
            }
        }

        internal Int32 DelayAttendant
        {
            get
            {
                return mecRemotingPorts.PortList[1].Delay;
            }
        }

        internal Int32 DelayAVUpdater
        {
            get
            {
                return mecRemotingPorts.PortList[2].Delay;
            }
        }

        internal Boolean CheckStateCompleted
        {
            get;
            set;
        }
    }
}
