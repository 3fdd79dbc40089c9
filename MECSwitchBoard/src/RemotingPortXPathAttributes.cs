/*
 * Attribute names that choose the parsing branch in Switch and GetPorts.
 */
namespace MECSwitchBoard
{
    public class RemotingPortXPathAttributes
    {
        public const string URL = "url";
        public const string PORT = "port";
        public const string VALUE = "value";
    }
}
