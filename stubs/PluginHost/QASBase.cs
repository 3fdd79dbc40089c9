// Stand-in for the queue action service's plug-in contract (SelraNix.ML.QAS.Base): the host hands each mail
// item (a table of properties keyed by the ItemSchema ids) to the plug-ins it has loaded.
using System.Collections;

namespace SelraNix.ML.QAS.Base
{
    public interface IHost
    {
    }

    public enum PluginFlags
    {
        pfNone = 0
    }

    public interface IPlugin
    {
        bool Init(IHost Host);
        bool Uninit();
        bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags);
    }

    public class Item
    {
        public readonly Hashtable Properties = new Hashtable();
    }

    public class ItemSchema
    {
        // action bits of MES_ACTIONS_PROP_CURRENT_ACTION
        public const int MES_ACTION_DELETE = 0x0001;
        public const int MES_ACTION_MOVE_TO_EXCHANGE_FOLDER = 0x0040;

        // property ids
        public const string MES_ACTIONS_PROP_MAIL_MESSAGE_ID = "MES_ACTIONS_PROP_MAIL_MESSAGE_ID";
        public const string MES_ACTIONS_PROP_CURRENT_ACTION = "MES_ACTIONS_PROP_CURRENT_ACTION";
        public const string MES_ACTIONS_MVEXCH_PROP_FOLDER = "MES_ACTIONS_MVEXCH_PROP_FOLDER";
        public const string MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST = "MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST";
        public const string MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION = "MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION";
        public const string PROPID_ItemRawDataFile = "PROPID_ItemRawDataFile";
    }
}
