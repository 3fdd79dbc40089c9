/*
 * Runs Exchange Management Shell commands through an in-process PowerShell runspace to check,
 * enable or disable a fixed set of four transport agents. A constructor builds the runspace
 * configuration and registers the Exchange snap-in once. Each of the three operations then opens
 * its own runspace from that configuration, runs its commands and disposes the runspace. Failures
 * are written to trace under the Switchboard category and returned as false rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using Diag=System.Diagnostics;
using System.Management.Automation;

namespace MECSwitchBoard
{
    internal class PSCall
    {
        private const string CATEGORY = "Switchboard";

        PSSnapInException snapInException;
        RunspaceConfiguration rsConfig;
        PSSnapInInfo info;

        /// <summary>
        /// The four agent identities acted on; CheckAgents matches them case-insensitively against
        /// each agent's Identity, and the enable and disable methods pass each one in this order.
        /// </summary>
        string[] mecAgents = new string[] { "LandetroAsRtSubmittedAgent", "LandetroAsRtRoutedAgent", "LandetroAvRoutingAgent", "LandetroMeSmtpAgent" };

        /// <summary>
        /// Always registers the Exchange 2007 admin snap-in; the out parameter receives any snap-in
        /// exception instead of it being thrown here.
        /// </summary>
        public PSCall()
        {
            rsConfig = RunspaceConfiguration.Create();
            info = rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
        }

        /// <summary>
        /// Chooses the snap-in from the installed Exchange version. Exchange2007 gets the 2007
        /// admin snap-in, and any value at or above Exchange2010SP1, by the enum's underlying
        /// numbers, gets the E2010 snap-in. For any other value no snap-in is added, so runspaces
        /// built from this configuration lack the Exchange cmdlets.
        /// </summary>
        public PSCall(MSExchangeInstalled msExchange)
        {
            rsConfig = RunspaceConfiguration.Create();
            if (msExchange == MSExchangeInstalled.Exchange2007)
            {
                info = rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
                Diag.Trace.WriteLine(string.Format("PSSnapin Loaded: {0}", "Microsoft.Exchange.Management.PowerShell.Admin for Exchange 2007"), CATEGORY);
            }
            else if (msExchange >= MSExchangeInstalled.Exchange2010SP1)
            {
                info = rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.E2010", out snapInException);
                Diag.Trace.WriteLine(string.Format("PSSnapin Loaded: {0}", "Microsoft.Exchange.Management.PowerShell.E2010 for Exchange 2010"), CATEGORY);
            }
        }

        /// <summary>
        /// Runs Get-TransportAgent and returns false once any of the four listed agents is reported
        /// disabled; after that, later output objects are read but no longer matched. Agents absent
        /// from the output are not checked, so the result is true unless a listed agent is present
        /// and disabled, or an error occurs. Any exception, including a missing Enabled or Identity
        /// property or a non-bool Enabled value, yields false.
        /// </summary>
        internal bool CheckAgents()
        {
            bool allEnabled = true;
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(rsConfig))
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    Command myCommand = new Command("Get-TransportAgent");
                    pipeline.Commands.Add(myCommand);

                    Collection<PSObject> commandOutput = pipeline.Invoke();

                    foreach (PSObject psObject in commandOutput)
                    {
                        PSPropertyInfo enabled = psObject.Properties["Enabled"];
                        PSPropertyInfo identity = psObject.Properties["Identity"];

                        bool agentEnabled = (bool)enabled.Value;
                        string agentIdentity = identity.Value.ToString();

                        if (allEnabled)
                        {
                            for (int j = 0; j < mecAgents.Length; j++)
                            {
                                if (mecAgents[j].Equals(agentIdentity, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Diag.Trace.WriteLine(string.Format("Check Agents: {0} {1}", mecAgents[j], agentEnabled), CATEGORY);
                                    if (agentEnabled == false)
                                    {
                                        allEnabled = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Error whilst checking for Transport Agents: {0}", ex.Message), CATEGORY);
                allEnabled = false;
            }
            return allEnabled;
        }

        /// <summary>
        /// Queues all four Enable-TransportAgent scripts on one pipeline and runs them with a
        /// single Invoke. -Confirm:$false stops PowerShell from prompting, which this
        /// non-interactive host could not answer. Returns true whenever Invoke returns without
        /// throwing.
        /// </summary>
        internal bool EnableAgents(string product)
        {
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(rsConfig))
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    for (int i = 0; i < mecAgents.Length; i++)
                    {
                        string cmdLet = "Enable-TransportAgent -Identity \"" + mecAgents[i] + "\" -Confirm:$false";
                        pipeline.Commands.AddScript(cmdLet);
                        Diag.Trace.WriteLine(string.Format("Added script: {0}", cmdLet), CATEGORY);
                    }
                    pipeline.Invoke();
                }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Error whilst enabling Transport Agents: {0}", ex.Message), CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// Mirrors EnableAgents with Disable-TransportAgent: the same single pipeline, the same
        /// single Invoke and the same false result on exception.
        /// </summary>
        internal bool DisableAgents(string product)
        {
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(rsConfig))
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    for (int i = 0; i < mecAgents.Length; i++)
                    {
                        string cmdLet = "Disable-TransportAgent -Identity \"" + mecAgents[i] + "\" -Confirm:$false";
                        pipeline.Commands.AddScript(cmdLet);
                        Diag.Trace.WriteLine(string.Format("Added script: {0}", cmdLet), CATEGORY);
                    }
                    pipeline.Invoke();
                }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Trace.WriteLine(string.Format("Error: Error whilst disabling Transport Agents: {0}", ex.Message), CATEGORY);
                return false;
            }
        }
    }
}
