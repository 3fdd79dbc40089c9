/*
 * Main reads the arguments, may restart the program in a second application domain with a
 * rewritten config, and otherwise runs the plug-in through Init, ProcessItem and Uninit on one
 * item made by BuildItem. The item's property table is both input and output: after ProcessItem it
 * is read back and printed sorted by key. The restarted copy gets the same arguments and, being
 * outside the default domain, goes straight to the plug-in run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

using SelraNix.ML.QAS.Base;
using SelraNix.ML.QAS.Plugins;

namespace SelraNix.ML.QAS.Plugins.Example
{
    //
    // Does the queue action service's part: loads the move-to-Exchange-folder plug-in, hands it one mail item
    // and prints what the plug-in returned and the item's properties afterwards.
    // Usage: QASPluginsExample.exe [-ewsurl URL] [-actions N] [-folder PATH] [-raw FILE] [-trace] [recipient ...]
    //
    public class Program
    {
        private class Host : IHost
        {
        }

        public static int Main(string[] args)
        {
            string ewsUrl = null;
            int actions = ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER;
            string folder = "Inbox\\Spam\\Caught";
            string raw = "sample.eml";
            List<string> recipients = new List<string>();
            // Each option takes the next argument by pre-incrementing i, so an option given last
            // throws IndexOutOfRangeException, and a non-numeric -actions value makes
            // Convert.ToInt32 throw FormatException. Any argument that is not an option becomes a
            // recipient.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-ewsurl": ewsUrl = args[++i]; break;
                    case "-actions": actions = Convert.ToInt32(args[++i]); break;
                    case "-folder": folder = args[++i]; break;
                    case "-raw": raw = args[++i]; break;
                    case "-trace": Trace.Listeners.Add(new ConsoleTraceListener()); break;
                    default: recipients.Add(args[i]); break;
                }
            }
            // When no recipients are given, two sample addresses are used, so the item never
            // carries an empty recipient list.
            if (recipients.Count == 0)
                recipients.AddRange(new string[] { "a.smith@example.com", "bob@example.com" });

            // The IsDefaultAppDomain check ends the recursion: the copy started in the new domain
            // sees -ewsurl again in the same args, but it is not the default domain, so it falls
            // through to the plug-in run.
            if (ewsUrl != null && AppDomain.CurrentDomain.IsDefaultAppDomain())
                return RunWithEWSUrl(ewsUrl, args);

            // From here on, relative paths such as the default raw file name sample.eml resolve
            // against the executable's folder, not the caller's working folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            MTEFPlugin plugin = new MTEFPlugin();
            Console.WriteLine("Init: " + plugin.Init(new Host()));

            Item item = BuildItem(actions, folder, raw, recipients.ToArray());
            PluginFlags flags = PluginFlags.pfNone;
            // flags starts as pfNone and is passed by reference; the second argument is a new,
            // empty Hashtable.
            Console.WriteLine("ProcessItem: " + plugin.ProcessItem(item, new Hashtable(), ref flags));
            // SortedList copies the property table to order its keys, and the foreach casts each
            // key to string. String arrays such as the recipient list print joined with "; "; any
            // other value goes through Convert.ToString, so a null prints as empty.
            foreach (string key in new SortedList(item.Properties).Keys)
            {
                object value = item.Properties[key];
                Console.WriteLine("  " + key + " = " + (value is string[] ? string.Join("; ", (string[])value) : Convert.ToString(value)));
            }

            Console.WriteLine("Uninit: " + plugin.Uninit());
            return 0;
        }

        /// <summary>
        /// Sets five properties on a new Item: a fixed message ID, the action code, the target
        /// folder with backslash separators (for example Inbox\Spam\Caught), the recipient array
        /// and the raw message file name.
        /// </summary>
        public static Item BuildItem(int actions, string folder, string raw, string[] recipients)
        {
            Item item = new Item();
            item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID] = "<sample-1@lottery.example.net>";
            item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = actions;
            item.Properties[ItemSchema.MES_ACTIONS_MVEXCH_PROP_FOLDER] = folder;
            item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] = recipients;
            item.Properties[ItemSchema.PROPID_ItemRawDataFile] = raw;
            return item;
        }

        // Runs the example again in an application domain whose config names the given EWS URL.
        private static int RunWithEWSUrl(string ewsUrl, string[] args)
        {
            XmlDocument config = new XmlDocument();
            config.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // If the config has no appSettings entry with key MTEFExchangeWebServicesUrl,
            // SelectSingleNode returns null and the cast result makes SetAttribute throw
            // NullReferenceException.
            XmlElement setting = (XmlElement)config.SelectSingleNode("/configuration/appSettings/add[@key='MTEFExchangeWebServicesUrl']");
            setting.SetAttribute("value", ewsUrl);
            // The process ID in the file name keeps two runs at the same time from sharing one
            // temporary config.
            string file = Path.Combine(Path.GetTempPath(), "QASPluginsExample." + Process.GetCurrentProcess().Id + ".config");
            config.Save(file);
            try
            {
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                setup.ConfigurationFile = file;
                // ExecuteAssembly runs this same program's Main in the new domain, which reads its
                // settings from the temporary config, and its return value becomes this method's
                // exit code.
                return AppDomain.CreateDomain("plug-in", null, setup).ExecuteAssembly(Assembly.GetEntryAssembly().Location, args);
            }
            finally
            {
                // Runs whether the inner run returns or throws, so the temporary config is removed
                // either way.
                File.Delete(file);
            }
        }
    }
}
