/*
 * XPath queries that select remoting client URLs, well-known URLs, channel ports, namespaced
 * component URLs and appSettings values for Switch and GetPorts. Only COMPONENT_URL uses the xns
 * prefix and needs the namespace manager.
 */
namespace MECSwitchBoard
{
    public class RemotingPortXPathQuery
    {
        // Common
        public const string CLIENT_URL = "//system.runtime.remoting/application/client[@url]";
        public const string WELLKNOWN_URL = "//system.runtime.remoting/application/client/wellknown[@url]";
        public const string CLIENT_CHANNEL_PORT = "//system.runtime.remoting/application/client/channels/channel[@port]";
        public const string CHANNEL_PORT = "//system.runtime.remoting/application/channels/channel[@port]";

        // Special cases
        public const string COMPONENT_URL = "xns:RemotingClientSettings/xns:Component/xns:URL";
        public const string KEY_URL = "//appSettings/add[@value]";
    }
}
