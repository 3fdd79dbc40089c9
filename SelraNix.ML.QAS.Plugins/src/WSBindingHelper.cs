/*
 * Prepares an Exchange Web Services binding for one mailbox at a time. AutoDiscoverAndBind chooses
 * the service URL: the URL cached by Autodiscover when the same mailbox was resolved last,
 * otherwise the configured URL, and Autodiscover itself when neither gives a usable value. Bind
 * then creates a fresh binding with the credentials and server version from the shared
 * MTEFInfoClass, and SetImpersonationOnMailbox points the binding at the mailbox. When self-signed
 * certificates are allowed, each bound host is recorded in a static set that the process-wide
 * certificate callback consults.
 */
using System;
using System.Collections.Concurrent;

using MEC;
using SelraNix.ML.QAS.Plugins;

using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace SelraNix.ML.QAS.Plugins
{
	internal class WSBindingHelper
	{
        private const string CATEGORY = "QAS.MTEF";
      


        SelraNix.ML.QAS.Plugins.webref.ExchangeServiceBinding 
                    m_binding = null;
        MTEFInfoClass   
                    m_mtef = null;


        private const bool TraceToConsole = false;

        // Hosts of the EWS URLs bound with AllowSelfSignedCertificates: only their certificates may have an untrusted chain.
        private static readonly ConcurrentDictionary<string, bool> m_selfSignedHosts = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);



        // Utilities
        // ---------
        public SelraNix.ML.QAS.Plugins.webref.ExchangeServiceBinding Binding { get { return m_binding; } }







        /// <summary>
        /// The Binding property stays null until a Bind call succeeds, and it is replaced on every
        /// later bind.
        /// </summary>
        public WSBindingHelper(MTEFInfoClass mtef)
        {
            m_mtef = mtef;
        }


		/// <summary>
		/// Each call builds a new binding, so state from a previous mailbox, including its
		/// impersonation, does not carry over.
		/// </summary>
		private bool Bind (string sBindingUrl) 
		{
			try
			{
				m_binding = new SelraNix.ML.QAS.Plugins.webref.ExchangeServiceBinding();

				ConsoleTrace ("Binding to URL: " + sBindingUrl);
				m_binding.Url = sBindingUrl;

				m_binding.Credentials = m_mtef.Credentials;

                m_binding.RequestServerVersionValue = new SelraNix.ML.QAS.Plugins.webref.RequestServerVersion();
                m_binding.RequestServerVersionValue.Version = m_mtef.ExchangeVersion;

                ConsoleTrace("ServerVersionInfo: " + m_mtef.ExchangeVersion);



				if (m_mtef.AllowSelfSignedCertificates)
				{
					m_selfSignedHosts[new Uri(sBindingUrl).Host] = true;
					// ServerCertificateValidationCallback is process-wide; removing the handler
					// before adding it keeps a single registration however many times Bind runs.
					ServicePointManager.ServerCertificateValidationCallback -= RemoteCertificateValidationCallback;
					ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
				}

				return true;
			}
			catch (Exception ex)
			{
				ConsoleTrace("ERROR:[Bind] " + ex.Message);
				m_binding = null;
				return false;
			}
		}





        public bool AutoDiscoverAndBind(string sMailbox)
        {
            try
            {
                ConsoleTrace("[AutoDiscoverAndBind] mbox: {0}", sMailbox);

                string sEWSUrl = "";

                // The Autodiscover cache holds only the last mailbox and its URL, so it saves a
                // lookup only when the same mailbox is processed again.
                if (Autodiscover.GetLastUser().Equals(sMailbox, StringComparison.CurrentCultureIgnoreCase))
                {
                    sEWSUrl = Autodiscover.GetLastEWSUrl();
                }
                else
                {
                    sEWSUrl = m_mtef.EWSUrl;
                }


                //--------------------------------------------------
                if ((string.IsNullOrEmpty(sEWSUrl)) || (sEWSUrl.Trim().Length < 3))
                {
                    // Invoke the discover service and retrieve the response.
                    //===================================
                    int maxHops = m_mtef.AutoDiscoverMaxHops;
                    //===================================

                    Autodiscover.AutodiscoverResponseXml response
                            = Autodiscover.Discover(sMailbox, m_mtef.Credentials, ref maxHops, m_mtef.AllowSelfSignedCertificates);

                    // Autodiscover runs only when the chosen URL is null, empty or shorter than 3
                    // characters after trimming; maxHops is passed by reference and starts from
                    // the configured limit.
                    if (response != null)
                    {
                        Autodiscover.ProtocolXml[] oProtocols = response.OutlookData.Account.Protocol;

                        // Only the first protocol entry's URL is used.
                        sEWSUrl = oProtocols[0].ASUrl;
                    }
                    else
                    {
                        return false;
                    }


                    // Caches the URL for this mailbox, so the next call for the same mailbox skips
                    // discovery.
                    Autodiscover.SetLastEWSUrlAndUser(sEWSUrl, sMailbox);
                }
                else
                {
                    ConsoleTrace("Using EWSUrl: " + sEWSUrl);
                }


                // Impersonation is applied only after a successful bind, since it modifies the new
                // binding.
                if (Bind(sEWSUrl))
                {
                    SetImpersonationOnMailbox(sMailbox);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                ConsoleTrace("ERROR:[AutoDiscoverAndBind] " + ex.Message);
                ConsoleTrace("ERROR:[AutoDiscoverAndBind] " + ex.StackTrace);

                return false;
            }
        }






        //--------------------------------------------------
        private void SetImpersonationOnMailbox(string sMailboxName)
        {
            try
            {
                ConsoleTrace("Impersonating on mailbox: " + sMailboxName);

                // Uses the mailbox address as the connecting identity, so later find and create
                // calls act on that mailbox; any exception is only logged and leaves the binding
                // without impersonation.
                m_binding.ExchangeImpersonation = new SelraNix.ML.QAS.Plugins.webref.ExchangeImpersonationType();
                m_binding.ExchangeImpersonation.ConnectingSID = new SelraNix.ML.QAS.Plugins.webref.ConnectingSIDType();
                m_binding.ExchangeImpersonation.ConnectingSID.Item = sMailboxName;

            }
            catch (Exception ex)
            {
                ConsoleTrace("ERROR:[SetImpersonationOnMailbox] " + ex.Message);
            }
        }




        // Some Internal Utilities
        // -----------------------

        private void ConsoleTrace (string message) 
        {
            Trace.WriteLine(message, CATEGORY);
        }
        /// <summary>
        /// The message is a composite format string, filled from args with string.Format.
        /// </summary>
        private void ConsoleTrace (string message, params object[] args) 
        {
            Trace.WriteLine(string.Format(message,args), CATEGORY);
        }



        // A callback method to validate the server certificate - used if AllowSelfSignedCertificates = true;
        // a chain error is accepted for the bound EWS hosts only
        private static bool RemoteCertificateValidationCallback(
            Object           sender, 
            X509Certificate  certificate, 
            X509Chain        chain, 
            System.Net.Security.SslPolicyErrors sslPolicyErrors) 
        {
            // Accepts a certificate with no errors, or one whose only error is
            // RemoteCertificateChainErrors when the request's host was recorded by Bind. A chain
            // error combined with a name mismatch, a non-HttpWebRequest sender, or any other host
            // is rejected.
            HttpWebRequest request = sender as HttpWebRequest;
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
                || (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors
                    && request != null && m_selfSignedHosts.ContainsKey(request.RequestUri.Host));
        }
	}
}
