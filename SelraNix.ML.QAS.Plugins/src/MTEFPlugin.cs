/*
 * Copies a filtered mail item into a named folder of each recipient's Exchange mailbox through
 * Exchange Web Services. The host calls Init once to resolve the product and middle-queue paths
 * and create the configuration object, then calls ProcessItem for each item. ProcessItem acts only
 * when the item's current-action bits include this plugin's action. It checks the item's
 * properties, builds an MTEFInfoClass from them and from app settings, and passes it to
 * ExecuteAction. ExecuteAction uses WSBindingHelper to reach each recipient's mailbox and
 * WSCreateHelper to save the raw MIME file there, then writes back the list of recipients that
 * failed.
 */
using System;
using System.Collections;
using System.IO;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using MEC;
using SelraNix.ML.ZENLELIO;
using SelraNix.ML.QAS.Base;
using SelraNix.ML.QAS.Plugins;
using SelraNix.ML.QAS.Plugins.webref;


using System.Diagnostics;
using System.Configuration;

using System.Xml.Serialization;
using System.Security.Cryptography;


namespace SelraNix.ML.QAS.Plugins
{
	/// <summary>
	/// Init must run before ProcessItem, because ProcessItem reads m_sMiddleQueue and m_config,
	/// which only Init sets.
	/// </summary>
	public class MTEFPlugin : IPlugin
	{
        private const string CATEGORY = "QAS.MTEF";

        private const string DIVIDER = "==========================================================================";

        /// <summary>
        /// Single bit within the item's current-action flags; ProcessItem tests it with a bitwise
        /// AND and clears it by subtraction.
        /// </summary>
        private readonly int ACTIONID = ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER;

		private IHost       m_host;

		private string m_sProductPath; 
		private string m_sMiddleQueue; 

		private IConfiguration m_config;


      
        /// <summary>
        /// Fixed arguments passed to EncDec.Decrypt in ProcessItem; changing any of them changes
        /// what the stored password turns into.
        /// </summary>
        private const string PASSPHRASE = "<passphrase>";
        private const string SALTVALUE = "<salt-value>";
        private string sHashAlgorithm = "SHA1";
        private int iPasswordIterations = 2;
        private string sInitVector = "@1B2c3D4e5F6g7H8";
        private int iKeySize = 256;


        //
        // Initializes the plugin
        //
        public bool Init(IHost Host)
        {
            Trace.WriteLine(String.Format("MTEFPlugin_ExchWS [PluginId:{0}] initialized.", ACTIONID), CATEGORY);

            m_host = Host;

            // ProductPath must be present: EndsWith is called on it below even when the
            // middle-queue setting is supplied.
            m_sProductPath = ConfigurationManager.AppSettings["ProductPath"];

            m_sMiddleQueue = ConfigurationManager.AppSettings["AntispamMiddleQueuePath"];

            // With no AntispamMiddleQueuePath setting, the queue sits under the product path, e.g.
            // ProductPath "C:\Prod" gives "C:\Prod\MiddleQueue", which becomes
            // "C:\Prod\MiddleQueue\" a few lines down.
            if (string.IsNullOrEmpty(m_sMiddleQueue))
                m_sMiddleQueue = Path.Combine(m_sProductPath, "MiddleQueue");



            //*** Make sure they're all slashed 

           if (! m_sProductPath.EndsWith("\\"))
               m_sProductPath = m_sProductPath + "\\";

            // The trailing backslash is needed because ProcessItem builds the raw-data path by
            // plain string concatenation with this value.
            if (!m_sMiddleQueue.EndsWith("\\"))
                m_sMiddleQueue = m_sMiddleQueue + "\\";


            Trace.WriteLine("Product path = <" + m_sProductPath + ">", CATEGORY);
            Trace.WriteLine("MiddleQueue path = <" + m_sMiddleQueue + ">", CATEGORY);


            // Kept for ProcessItem, which reads the Exchange username and password from it for
            // each item.
            m_config = SelraNix.ML.ZENLELIO.Configuration.CreateInstance();

            

            return true;
        }

         // Uninitializes the plugin
        public bool Uninit()
        {
            Trace.WriteLine("MTEFPlugin_ExchWS uninitialized.", CATEGORY);

            return true;
        }


        // 
        // Process item.
        //
        public bool ProcessItem( Item item, Hashtable infringedRules, ref PluginFlags flags)
        {
		    try
		    {
                // The plugin never asks the host for special handling; success or failure is
                // reported only through the return value and the item's properties.
                flags = PluginFlags.pfNone;

                string sMessageId = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);

                int iCurrentActions = Convert.ToInt32(item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);

                // Items without this action's bit fall through to the final return true,
                // untouched.
                if ((iCurrentActions & ACTIONID) == ACTIONID)
                {
                    Trace.WriteLine(DIVIDER, CATEGORY);
                    Trace.WriteLine(String.Format("------- Message-Id {0} is getting processed for CURRENT action -------", sMessageId), CATEGORY);

                    // A deleted item returns true at once and keeps this action's bit set.
                    if ((iCurrentActions & ItemSchema.MES_ACTION_DELETE) == ItemSchema.MES_ACTION_DELETE)
                    {
                        Trace.WriteLine("Item was DELETED.", CATEGORY);

                        return true;
                    }

                    MTEFInfoClass mtef = new MTEFInfoClass();

                    Trace.WriteLine("Getting the mailbox folder...", CATEGORY);
                    // Each required property is checked in turn; the first one missing or blank
                    // returns false before any web service call is made.
                    if (item.Properties[ItemSchema.MES_ACTIONS_MVEXCH_PROP_FOLDER] == null)
                    {
                        Trace.WriteLine("ERROR: Unspecified folder!", CATEGORY);
                        return false;
                    }
                    mtef.MailboxFolder = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_MVEXCH_PROP_FOLDER]);
                    if (mtef.MailboxFolder.Trim().Length == 0)
                    {
                        Trace.WriteLine("ERROR: Specified folder is empty!", CATEGORY);
                        return false;
                    }
                    Trace.WriteLine("MES_ACTIONS_MVEXCH_PROP_FOLDER=" + mtef.MailboxFolder, CATEGORY);


                    Trace.WriteLine("Getting the recipients...", CATEGORY);
                    if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] == null)
                    {
                        Trace.WriteLine("ERROR: Recipients not found", CATEGORY);
                        return false;
                    }
                    // The recipient list is stored as-is; ExecuteAction enumerates it as strings,
                    // and on partial failure it replaces this property with only the failed
                    // addresses.
                    mtef.Recipients = (Array)item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];
                    Trace.WriteLine("MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST (recipients) found", CATEGORY);


                    Trace.WriteLine("Getting raw data filename...", CATEGORY);
                    if (item.Properties[ItemSchema.PROPID_ItemRawDataFile] == null)
                    {
                        Trace.WriteLine("ERROR: Raw data filename not found!", CATEGORY);
                        return false;
                    }
                    string sRawDataFilename = item.Properties[ItemSchema.PROPID_ItemRawDataFile].ToString();
                    Trace.WriteLine("Raw filename = <" + sRawDataFilename + ">", CATEGORY);

                    // Example: middle queue "C:\Prod\MiddleQueue\" and raw file "abc.eml" give
                    // "C:\Prod\MiddleQueue\abc.eml".
                    mtef.RawDataFullPath = m_sMiddleQueue + sRawDataFilename;




					Trace.WriteLine("Get the web services credentials...", CATEGORY);
					//*** Get the web services credentials
					string sDomainUsername = "";
					string sPassword = "";
                    m_config.GetMoveToExchangeUsernamePassword(ref sDomainUsername, ref sPassword);

                    string sDomain = null;
                    string sUsername = null;
					if (! ParseDomainAndUsername(sDomainUsername, out sDomain, out sUsername))
					{
						Trace.WriteLine("ERROR: Parsing domain & username from [" + sDomainUsername + "]");
						return false;
					}

					Trace.WriteLine("Processing password...", CATEGORY);

                    // The configured password is passed through EncDec.Decrypt with the class's
                    // fixed parameters, and the result is used as the credential's password.
                    string sDecryptedPassword = EncDec.Decrypt(sPassword, PASSPHRASE, SALTVALUE
                        , sHashAlgorithm, iPasswordIterations, sInitVector, iKeySize);

					mtef.Credentials = new NetworkCredential(sUsername, sDecryptedPassword, sDomain);




                    string sEWSVersion = ConfigurationManager.AppSettings["MTEFWSExchangeVersionType"];
                    // Only "exchange2010", compared without regard to case, selects Exchange2010;
                    // any other value, including a missing setting, selects Exchange2007_SP1.
                    if ("exchange2010".Equals(sEWSVersion, StringComparison.CurrentCultureIgnoreCase))
                        mtef.ExchangeVersion = ExchangeVersionType.Exchange2010;
                    else
                        mtef.ExchangeVersion = ExchangeVersionType.Exchange2007_SP1;

                    Trace.WriteLine("Exchange version: " + sEWSVersion, CATEGORY);



                    // A missing setting converts to 0 for the hop count and to false for
                    // self-signed certificates; a value that cannot be parsed throws, and the
                    // catch below turns that into false.
                    mtef.AutoDiscoverMaxHops = Convert.ToInt32( ConfigurationManager.AppSettings["MTEFAutoDiscoverMaxHops"]);


                    mtef.AllowSelfSignedCertificates = Convert.ToBoolean(ConfigurationManager.AppSettings["MTEFAllowSelfSignedCertificates"]);

                    // An empty or missing URL makes WSBindingHelper run Autodiscover for each
                    // mailbox instead of using this URL.
                    mtef.EWSUrl = ConfigurationManager.AppSettings["MTEFExchangeWebServicesUrl"];
                    Trace.WriteLine("EWS url: " + mtef.EWSUrl, CATEGORY);



                    //**** Execute the action 
                    //
                    if (ExecuteAction(item, mtef))
                    {
                        Trace.WriteLine("Removing action from the current actions flag...", CATEGORY);
                        // The bit was confirmed set above, so subtracting it clears only this
                        // action. For example, this bit plus one other bit leaves just the other
                        // bit.
                        iCurrentActions -= ACTIONID;
                        item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = iCurrentActions;

                        item.Properties[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION] = false;
                    }
                    else
                    {
                        // On failure the global action is triggered, and the recipient list now
                        // holds only the mailboxes that failed. The action bit is cleared in both
                        // branches, so this plugin does not run again for the item.
                        Trace.WriteLine("Triggering the Global actions flag...", CATEGORY);
                        item.Properties[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION] = true;

                        Trace.WriteLine("Removing action from the current actions flag...", CATEGORY);
                        iCurrentActions -= ACTIONID;
                        item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = iCurrentActions;
                    }
                }
                // True is returned both when the action ran and when it did not apply; false comes
                // only from missing input or an exception.
                return true;
		    }
		    catch (Exception ex)
		    {
                // Any exception, including one from property conversion or decryption, is logged
                // with its inner exception and reported as false, leaving the item's action bits
                // unchanged.
                Trace.WriteLine("ERROR:[ProcessItem] " + ex.Message + " Source:" + ex.Source + " ", CATEGORY);
                Trace.WriteLine("ERROR Stack Trace: " + ex.StackTrace, CATEGORY);

                Exception inner = ex.InnerException;
                if (inner != null)
                {
                    Trace.WriteLine("ERROR: InnerException:" + inner.Message + " Source:" + inner.Source + " ", CATEGORY);
                    Trace.WriteLine("ERROR InnerException Stack Trace: " + inner.StackTrace, CATEGORY);
                }
			    return false;
		    }
        }


        /// <summary>
        /// Returns true only if every recipient that contains '@' got the item; one binding helper
        /// is shared by all recipients and rebinds for each mailbox.
        /// </summary>
        private bool ExecuteAction(Item item, MTEFInfoClass mtef)
        {
	        try
	        {
                WSFindHelper findHelper;
                FolderIdType folderIdType;
                WSCreateHelper createHelper;
                string sRecipientsFailed = "";
                
                // Decode the recipients X500 or LegacyExchAddr if needed
                //
                string sMailbox;
                ADHelper    adHelper = new ADHelper();

                // Holds the credentials, version, URL and certificate settings used for every
                // recipient's binding.
                WSBindingHelper bindingHelper = new WSBindingHelper(mtef); 

                if (mtef.Recipients == null)
                {
                    Trace.WriteLine("ERROR: No recipients found!", CATEGORY);
                    return false;
                }

                foreach (string sRecipient in mtef.Recipients)
                {
                    sMailbox = sRecipient.Trim();

                    // Blank entries and entries without '@' are skipped silently; they are not
                    // counted as failures and are dropped from the rewritten recipient list.
                    if ((sMailbox.Length > 0) && (sMailbox.IndexOf('@') != -1))
                    {
                        try
                        {
                            Trace.WriteLine(String.Format("--- Executing action on mailbox [{0}] ---", sMailbox), CATEGORY);
                            // From here on, sMailbox holds the primary address, so the failure
                            // list records that address rather than the original entry.
                            sMailbox = adHelper.GetPrimaryAddress(sMailbox);

							if (bindingHelper.AutoDiscoverAndBind (sMailbox) ) 
							{
                                findHelper = new WSFindHelper(bindingHelper.Binding);

                                folderIdType = findHelper.FindFolder(mtef.MailboxFolder);
                                if (folderIdType != null)
                                {
                                    createHelper = new WSCreateHelper(bindingHelper.Binding);
                                    if (!createHelper.CreateItemFromMIME(mtef.RawDataFullPath, folderIdType))
                                    {
                                        Trace.WriteLine("ERROR: CreateItemFromMIME failed", CATEGORY);
                                        sRecipientsFailed = sRecipientsFailed + sMailbox + ";";
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("ERROR: folderIdType=null", CATEGORY);
                                    sRecipientsFailed = sRecipientsFailed + sMailbox + ";";
                                }
                            }
							else
							{
								Trace.WriteLine("ERROR: AutoDiscover() returned false", CATEGORY);
								sRecipientsFailed = sRecipientsFailed + sMailbox + ";";
							}
						}
						catch (Exception e)
                        {
							Trace.WriteLine("ERROR:[on processing recipient " + sMailbox + "] " + e.Message, CATEGORY);
                            sRecipientsFailed = sRecipientsFailed + sMailbox + ";";
                        }
                    }
                }

                if (sRecipientsFailed.Length > 0)
                {
                    //*** Remove extra semi-colon
                    char[] semicolon = ";".ToCharArray();
                    sRecipientsFailed = sRecipientsFailed.TrimEnd(semicolon);

                    Trace.WriteLine("List of failed recipients: " + sRecipientsFailed, CATEGORY);

                    // The item keeps only the failed recipients, so a later retry or global action
                    // targets just those mailboxes.
                    item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] = sRecipientsFailed.Split(semicolon);


                    return false;
                }

                return true;        // Nothing failed when this line is reached
	        }
	        catch (Exception ex)
	        {
                Trace.WriteLine("ERROR:[ExecuteAction] " + ex.Message, CATEGORY);

                return false;
	        }
        }



		/// <summary>
		/// Returns false only when an exception is thrown, such as for a null input; a string that
		/// contains a separator always splits into at least two tokens, so index 1 exists. Tokens
		/// after the second are ignored.
		/// </summary>
		private bool ParseDomainAndUsername(string sDomainUsername, out string sDomain, out string sUsername)
		{
			Trace.WriteLine("Parsing domain from username...", CATEGORY);
			sDomain = sUsername = null;

			try
			{
				string[] sTokens = null;
				// The backslash form is checked first: "CORP\jdoe" gives domain "CORP" and user
				// "jdoe", and "CORP\j@x" also takes this branch.
				if (sDomainUsername.IndexOf('\\') > -1)
				{
					sTokens = sDomainUsername.Split("\\".ToCharArray());

					sDomain   = sTokens[0].Trim();
					sUsername = sTokens[1].Trim();
				}
				else if (sDomainUsername.IndexOf('@') > -1)
				{
					sTokens = sDomainUsername.Split("@".ToCharArray());

					sDomain   = sTokens[1].Trim();
					sUsername = sTokens[0].Trim();
				}
				else
				{
					// A bare name leaves the domain null, so the credential carries no domain.
					sUsername = sDomainUsername.Trim();
				}

                Trace.WriteLine(String.Format("Domain:{0} Username:{1}", sDomain, sUsername), CATEGORY);
				return true;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("ERROR:[ParseDomainAndUsername] " + ex.Message, CATEGORY);

				return false;
			}
		}
    }
}
