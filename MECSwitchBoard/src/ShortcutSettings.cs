namespace MECSwitchBoard
{
    /// <summary>
    /// MEC.ConfigurationShortcut.xml: which host the configuration shortcut opens.
    /// </summary>
    public class ShortcutSettings
    {
        /// <summary>
        /// 0 = IIS, 1 = local (Cassini) host.
        /// </summary>
        public int HostId { get; set; }
    }
}
