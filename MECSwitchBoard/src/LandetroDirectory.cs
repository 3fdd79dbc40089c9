/*
 * Handles the LANDETRO Directory form of the remote directory settings, adding the port of the
 * ISecurity WCF endpoint to what the base class keeps. Load reads that endpoint from the first
 * listed client settings file and pulls out its port. The form fills WcfPort and the remote AD
 * fields through updateADSettings. Save writes the rewritten endpoint string back into every
 * listed file. SavePort reuses the endpoint string that LoadPort captured, so Load has to run
 * before Save. Errors in either port step go to the trace rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Diagnostics;
using System.Management.Automation;
using System.IO;
using System.Windows.Forms;
using System.Management.Automation.Runspaces;
using System.Net;
using System.DirectoryServices;
using MEC.ConfigurationServices;
using MEC.ConfigurationServices.Base;
using MEC.Sid;
using MEC.Configuration.Base;

namespace MECSwitchBoard
{
    class LandetroDirectory : RemoteDirectory
    {
        private static readonly Regex PortRegex = new Regex(":(?<port>\\d+)/");

        private string _endPointString;
        private int _loadedPort;

        /// <summary>
        /// The paths are relative, so they resolve against the process working directory. LoadPort
        /// reads only the first entry, and SavePort writes all of them in list order.
        /// </summary>
        private readonly List<string> _xmlPaths = new List<string>();

        public int WcfPort { get; set; }

        public LandetroDirectory(Settings settings, Helpers hlp) : base(settings, hlp)
        {
            _xmlPaths.Add(@"Data/WCFClientSettings.xml");
            _xmlPaths.Add(@"Attendant/data/WCFClientSettings.xml");
            _xmlPaths.Add(@"Antispam/Data/WCFClientSettings.xml");
            _xmlPaths.Add(@"Backend/data/WCFClientSettings.xml");
            _xmlPaths.Add(@"EmailSecurity/Data/WCFClientSettings.xml");
            _xmlPaths.Add(@"Data/WCFClientSettings.xml");
        }

        private void LoadPort()
        {
            try
            {
                Trace.WriteLine("Loading LANDETRO Directory Endpoint port...", CATEGORY);

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(this._xmlPaths.First());
                var rootElem = xmlDoc.DocumentElement;
                if (rootElem == null) throw new XmlException("Could not get the root element of XML in " + this._xmlPaths.First());

                var securityEndPoint = rootElem.SelectSingleNode("//WCFServiceEndPoint[@ContractName=\"LANDETRO.Directory.API.ISecurity\"]/@EndPoint");
                if (securityEndPoint == null) throw new XmlException("Could not get the EndPoint for ISecurity in " + this._xmlPaths.First());
                _endPointString = securityEndPoint.Value;

                var portMatch = PortRegex.Match(this._endPointString);
                if (portMatch.Success)
                {
                    // Both fields get the parsed value, so SettingsChanged stays false until the
                    // form supplies a different WcfPort.
                    this._loadedPort = this.WcfPort = Int32.Parse(PortRegex.Match(this._endPointString).Result("${port}"));
                    Trace.WriteLine("Loading LANDETRO Directory Endpoint port successfully... SUCCESS", CATEGORY);
                }
                else
                {
                    // With no port, WcfPort is set to 0 and _loadedPort is left unchanged. The
                    // exception goes only to the catch below, which traces it.
                    this.WcfPort = 0;
                    throw new XmlException("Could not find the port in " + this._endPointString);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Error while reading ISecurity port: " + exc.Message, CATEGORY);
                Trace.WriteLine(exc.StackTrace, CATEGORY);
                Trace.WriteLine("Saving LANDETRO Directory Endpoint port... FAILED", CATEGORY);
            }
        }

        private bool SavePort()
        {
            try
            {
                Trace.WriteLine("Saving LANDETRO Directory Endpoint port...", CATEGORY);

                this._endPointString = LandetroDirectory.PortRegex.Replace(this._endPointString, ":" + this.WcfPort + "/");

                var xmlDoc = new XmlDocument();

                foreach (var xmlPath in this._xmlPaths)
                {
                    xmlDoc.Load(xmlPath);
                    var securityEndPoint = xmlDoc.SelectSingleNode("//WCFServiceEndPoint[@ContractName=\"LANDETRO.Directory.API.ISecurity\"]/@EndPoint");
                    // A file without the ISecurity endpoint stops the loop, but files earlier in
                    // the list have already been saved with the new value.
                    if (securityEndPoint == null) throw new XmlException("Could not find ISecurity endpoint node in XML file " + xmlPath);

                    securityEndPoint.Value = this._endPointString;
                    xmlDoc.Save(xmlPath);
                    Trace.WriteLine("Set LANDETRO Directory port for " + xmlPath, CATEGORY);
                }

                Trace.WriteLine("Saving LANDETRO Directory Endpoint port... SUCCESS", CATEGORY);

                return true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Error while reading ISecurity port: " + exc.Message, CATEGORY);
                Trace.WriteLine(exc.StackTrace, CATEGORY);
                Trace.WriteLine("Saving LANDETRO Directory Endpoint port... FAILED", CATEGORY);
                return false;
            }
        }

        public override void Load()
        {
            base.Load();
            LoadPort();
        }

        public override bool Save()
        {
           // Both saves run even if the first one fails, because each result is taken before they
           // are combined.
           bool generalSuccess = base.Save();
           bool portSuccess = SavePort();
           return generalSuccess && portSuccess;
        }

        public override void updateADSettings(SwitchBoardForm form)
        {
            try
            {
                // Remote mode builds fresh ADSettings from the form fields, and a port that does
                // not parse becomes 0. Local mode gets an empty RemoteAD with IsLocalAD set.
                if (!ADSettingsLoad.IsLocalAD)
                {
                    ADSettings = new ADSettings();
                    ADSettings.RemoteAD = new RemoteAD();
                    ADSettings.RemoteAD.IsSSL = form.chkLandetroDirSSL.Checked;
                    ADSettings.RemoteAD.Username = form.txtBxLandetroDirUser.Text;
                    ADSettings.RemoteAD.Password = form.txtBxLandetroDirPassword.Text;
                    int port;
                    Int32.TryParse(form.txtBxLandetroDirPort.Text, out port);
                    ADSettings.RemoteAD.Port = port;
                    ADSettings.RemoteAD.Server = form.txtBxLandetroDirHost.Text;
                }
                else
                {
                    ADSettings = new ADSettings();
                    ADSettings.RemoteAD = new RemoteAD();
                    ADSettings.IsLocalAD = true;
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the form falls back to local-AD settings.
                Trace.WriteLine(string.Format("Warn, error while updating LANDETRO Directory ADSettings: {0}", e.Message), CATEGORY);
                Trace.WriteLine("StackTrace: " + e.StackTrace, CATEGORY);
                ADSettings = new ADSettings();
                ADSettings.RemoteAD = new RemoteAD();
                ADSettings.IsLocalAD = true;
            }
            // The WCF port is read outside the try, so it is updated even when the fallback above
            // was taken. Non-numeric text gives 0.
            int wcfPort;
            Int32.TryParse(form.txtBxLandetroDirWCFPort.Text, out wcfPort);
            this.WcfPort = wcfPort;

        }

        public override bool SettingsChanged()
        {
            // True when the base settings changed or the WCF port differs from the value last
            // loaded.
            return base.SettingsChanged() || !(_loadedPort == WcfPort);
        }

        public override bool TestADSettings(SwitchBoardForm sbf)
        {
            updateADSettings(sbf);
            try
            {
                bool isLandetroDirectory;
                string singleUser, domain;
                // Only the user part returned by ParseUsernameDomain is kept. The domain output is
                // dropped, and the stored Username is overwritten with that user part.
                GetSId.ParseUsernameDomain(ADSettings.RemoteAD.Username, out singleUser,out domain);
                ADSettings.RemoteAD.Username = singleUser;
                
                bool isConnectionSuccessful = GetSId.IsLandetroDirectoryTestSuccessful(ADSettings.RemoteAD.Server,ADSettings.RemoteAD.Username,ADSettings.RemoteAD.Password,ADSettings.RemoteAD.Port, ADSettings.RemoteAD.IsSSL, out isLandetroDirectory);
                ADSettings.RemoteAD.IsLANDETRODirectory = isLandetroDirectory;
                // Success needs both a working connection and confirmation that the server is a
                // LANDETRO Directory. A reachable server of another kind returns false, with
                // IsLANDETRODirectory already recorded as false.
                if (isConnectionSuccessful && isLandetroDirectory)
                {
                    Trace.WriteLine("Testing LANDETRO Directory connection returned true", CATEGORY);
                    return true;
                }
                if (isConnectionSuccessful)
                {
                    Trace.WriteLine("Testing LANDETRO Directory connection returned that the information are not poiting to a LANDETRO Directory installation. If this was really intended, please reinstall the product in Remote AD mode.", CATEGORY);
                    return false;
                }
                Trace.WriteLine("Testing LANDETRO Directory connection returned false", CATEGORY);
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Error when Testing Rempote ADSettings with error: {0}",ex.Message), CATEGORY);
                Trace.WriteLine("StackTrace" + ex.StackTrace, CATEGORY);
                return false;
            }
        }
    }
}
