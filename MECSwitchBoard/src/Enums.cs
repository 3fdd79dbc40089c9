namespace MECSwitchBoard
{
    /// <summary>
    /// Web configuration UI hosting mode: IIS virtual directories or the local (Cassini) host.
    /// </summary>
    public enum MECuiModes
    {
        NONE,
        IISMODE,
        LOCALMode
    }

    /// <summary>
    /// Mail server found by the installer (rule value MODEXCH); ordered, as the code compares
    /// them with less and greater than.
    /// </summary>
    public enum MSExchangeInstalled
    {
        Error = -1,
        IIS = 0,
        NoExchange = IIS,
        Exchange2000 = 1,
        Exchange2003 = 2,
        Exchange2007 = 3,
        Exchange2010 = 4,
        Exchange2010SP1 = Exchange2010,
        Exchange2013 = 5
    }

    internal static class ExchangeInstallType
    {
        /// <summary>
        /// Install types below this one (IIS, Exchange 2000 and 2003) deliver through the SMTP
        /// service; from Exchange 2007 on the Exchange transport service is used.
        /// </summary>
        internal const MSExchangeInstalled InstalledOnlyE2K3 = MSExchangeInstalled.Exchange2007;
    }

    internal enum Platform
    {
        X86,
        X64,
        Unknown
    }

    /// <summary>
    /// Outcome of a remoting port check; stored in RemotingPorts.xml.
    /// </summary>
    public enum RemotingPortState
    {
        ServiceFail,
        ServiceRunPortConn,
        ServiceRunPortInUse,
        ServiceRunPortFree,
        ServiceRunPortFail,
        RetrieveFail
    }
}
