using System;
using System.Diagnostics;
using MEC.ConfigurationServices;

namespace MECSwitchBoard
{
    /// <summary>
    /// Hosting mode of the web configuration UI and its IIS settings: the values found at load
    /// (*Load) and the values the user asked for. The mode comes from the configuration rule that
    /// Operations.SetUIMode writes (UIMODE 0 = IIS, 1 = local); the virtual directories, web
    /// addresses and site id from the registry values that Operations.UIModeConfigRegistrySettings
    /// writes.
    /// </summary>
    internal class UIModeSettings
    {
        private const string CATEGORY = "Switchboard";
        private const string RULE_GENERAL = "Rule://general/<General>";

        private bool iisUIModeLoad = false;
        private bool localUIModeLoad = false;
        private string virtualDirLoad = string.Empty;
        private string rssVirtualDirLoad = string.Empty;
        private string webAddressLoad = string.Empty;
        private int webSiteNumLoad = 0;

        internal UIModeSettings()
        {
            VirtualDir = string.Empty;
            RssVirtualDir = string.Empty;
            WebAddress = string.Empty;
            WebAddressIISLoad = string.Empty;
            WebAddressRoot = string.Empty;
            RssWebAddress = string.Empty;
        }

        /// <summary>
        /// Loads the current mode and IIS settings; the requested values start equal to them.
        /// False when the mode cannot be read.
        /// </summary>
        internal bool ResolveSettings(Helpers hlp)
        {
            IRule rule = null;
            try
            {
                ConfigurationService configService = hlp.GetAntiMalwareConfigSrv();
                rule = configService.Read(RULE_GENERAL);
                int uiMode = Convert.ToInt32(rule.GetValue("UIMODE"));
                iisUIModeLoad = uiMode == 0;
                localUIModeLoad = uiMode == 1;
                Trace.WriteLine(string.Format("UI mode from configuration: {0}", uiMode), CATEGORY);

                virtualDirLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "VirtualDir");
                rssVirtualDirLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "RssVirtualDir");
                webAddressLoad = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebAddress");
                string siteNum = hlp.GetRegistryEntry(hlp.ProductRegKeyESEC, string.Empty, "WebSiteNum");
                if (!int.TryParse(siteNum, out webSiteNumLoad))
                {
                    int.TryParse(hlp.GetRegistryEntry(hlp.ProductRegKey, "Setup", "IISWebSiteId"), out webSiteNumLoad);
                }

                IISUIMode = iisUIModeLoad;
                LocalUIMode = localUIModeLoad;
                VirtualDir = virtualDirLoad;
                RssVirtualDir = rssVirtualDirLoad;
                WebAddress = webAddressLoad;
                WebSiteNum = webSiteNumLoad;
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Resolving UI mode settings failed: {0}", e.Message), CATEGORY);
                return false;
            }
            finally
            {
                if (rule != null)
                {
                    rule.Close();
                }
            }
        }

        /// <summary>
        /// True when the mode changed, or in IIS mode when the site, a virtual directory or the
        /// web address changed.
        /// </summary>
        internal bool SettingsChanged()
        {
            if (SettingsChangedUIMode())
            {
                return true;
            }
            return IISUIMode && (SettingsChangedVirtualDir() || SettingsChangedRSSVirtualDir() ||
                !string.Equals(WebAddress, webAddressLoad, StringComparison.OrdinalIgnoreCase));
        }

        internal bool SettingsChangedUIMode()
        {
            return IISUIMode != iisUIModeLoad || LocalUIMode != localUIModeLoad;
        }

        /// <summary>
        /// The configuration virtual directory has a new name or moves to another site.
        /// </summary>
        internal bool SettingsChangedVirtualDir()
        {
            return WebSiteNum != webSiteNumLoad ||
                !string.Equals(VirtualDir, virtualDirLoad, StringComparison.OrdinalIgnoreCase);
        }

        internal bool SettingsChangedRSSVirtualDir()
        {
            return WebSiteNum != webSiteNumLoad ||
                !string.Equals(RssVirtualDir, rssVirtualDirLoad, StringComparison.OrdinalIgnoreCase);
        }

        internal bool IISUIModeLoad { get { return iisUIModeLoad; } }

        internal bool LocalUIModeLoad { get { return localUIModeLoad; } }

        internal bool IISUIMode { get; set; }

        internal bool LocalUIMode { get; set; }

        internal string VirtualDir { get; set; }

        internal string VirtualDirLoad { get { return virtualDirLoad; } }

        internal string RssVirtualDir { get; set; }

        internal string RssVirtualDirLoad { get { return rssVirtualDirLoad; } }

        internal string WebAddress { get; set; }

        /// <summary>
        /// The configured address, from the registry.
        /// </summary>
        internal string WebAddressLoad { get { return webAddressLoad; } }

        /// <summary>
        /// The address of the configured IIS site, set while the sites are listed.
        /// </summary>
        internal string WebAddressIISLoad { get; set; }

        internal string WebAddressRoot { get; set; }

        internal string RssWebAddress { get; set; }

        internal int WebSiteNum { get; set; }

        internal int WebSiteNumLoad { get { return webSiteNumLoad; } }

        internal bool HostNameCheckFail { get; set; }

        internal bool HostNameCheckComplete { get; set; }
    }
}
