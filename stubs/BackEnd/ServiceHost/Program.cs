// Stand-in for the product's back-end Windows services (Backend, Attendant, AV updater and the others).
// One host program: each service runs a copy of it named after the service's executable, so that the
// copy's own .config (listed in RemotingPorts.xml's ConfigFileList) configures .NET Remoting and the
// port the service listens on; the objects it serves are the wellknown entries of that file.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;

namespace MEC.ServiceHost
{
    internal static class Program
    {
        private const string CATEGORY = "ServiceHost";

        private static void Main()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            try
            {
                RemotingConfiguration.Configure(config, false);
                Trace.WriteLine(string.Format("Service started; remoting configured from {0}", config), CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Remoting configuration from {0} failed: {1}", config, ex.Message), CATEGORY);
            }
            string starting = Environment.GetEnvironmentVariable("MEC_SERVICE_STARTING_FILE");
            if (!string.IsNullOrEmpty(starting))
            {
                File.Delete(starting);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
