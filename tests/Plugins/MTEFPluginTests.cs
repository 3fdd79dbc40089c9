using System;
using System.Collections;
using System.IO;
using System.Reflection;
using SelraNix.ML.QAS.Base;
using SelraNix.ML.QAS.Plugins;
using SelraNix.ML.QAS.Plugins.Example;
using Xunit;

namespace Tests.Plugins
{
	public class MTEFPluginTests
	{
		private const string EWSURL = "http://127.0.0.1/EWS/Exchange.asmx";
		private const string CAUGHT = "Top of Information Store/Inbox/Spam/Caught";
		/// <summary>
		/// Matched by index with the values array in Run, so the two must keep the same order.
		/// </summary>
		private static readonly string[] s_keys = { "ewsUrl", "actions", "folder", "raw", "recipients" };

		// A copy of the example's data in a new folder, and an application domain whose config points the plug-in
		// and the stand-ins at it (the settings are read through ConfigurationManager).
		private static AppDomain NewDomain(string ewsUrl, out string dir)
		{
			dir = Path.Combine(Path.GetTempPath(), "qas-" + Guid.NewGuid().ToString("N"));
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "SelraNix.ML.QAS.Plugins", "example", "data");
			foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
			{
				// The suffix keeps its leading separator, so <data>/MiddleQueue/sample.eml becomes
				// <dir>/MiddleQueue/sample.eml.
				string target = dir + file.Substring(data.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			string config = Path.Combine(dir, "app.config");
			// {0} is the copy, {1} is the EWS URL under test, which may be empty, and {2} is the
			// autodiscover URL, always EWSURL.
			File.WriteAllText(config, string.Format("<configuration><appSettings>"
				+ "<add key='ProductPath' value='{0}'/><add key='AntispamMiddleQueuePath' value='{0}/MiddleQueue'/>"
				+ "<add key='MTEFExchangeWebServicesUrl' value='{1}'/><add key='MTEFAutoDiscoverMaxHops' value='10'/>"
				+ "<add key='MTEFAllowSelfSignedCertificates' value='true'/><add key='MTEFWSExchangeVersionType' value='Exchange2010'/>"
				+ "<add key='ExchangeStorePath' value='{0}/store'/><add key='AutodiscoverEWSUrl' value='{2}'/>"
				+ "<add key='ADDirectoryFile' value='{0}/directory.xml'/><add key='ZenlelioSettingsFile' value='{0}/zenlelio.xml'/>"
				+ "</appSettings></configuration>", dir, ewsUrl, EWSURL));
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			// Uses the same application base as the test domain so the same assemblies load; only
			// the config file differs.
			return AppDomain.CreateDomain(dir, null, setup);
		}

		// Runs the plug-in as the example does (Init, ProcessItem unless actions < 0, Uninit) in its own domain.
		private static Hashtable Run(string ewsUrl, int actions, string folder, string raw, out string dir, params string[] recipients)
		{
			AppDomain domain = NewDomain(ewsUrl, out dir);
			try
			{
				object[] values = { ewsUrl, actions, folder, raw, recipients };
				for (int i = 0; i < s_keys.Length; i++)
					domain.SetData(s_keys[i], values[i]);
				// Everything passed in or returned must be serializable to cross between domains.
				domain.DoCallBack(RunInDomain);
				return (Hashtable)domain.GetData("result");
			}
			finally
			{
				// The domain is unloaded even when the callback throws, so no domain and its
				// settings outlive a test.
				AppDomain.Unload(domain);
			}
		}

		private static void RunInDomain()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			MTEFPlugin plugin = new MTEFPlugin();
			Hashtable result = new Hashtable();
			result["Init"] = plugin.Init(null);
			int actions = (int)domain.GetData("actions");
			if (actions >= 0)
			{
				Item item = Program.BuildItem(actions, (string)domain.GetData("folder"), (string)domain.GetData("raw"), (string[])domain.GetData("recipients"));
				PluginFlags flags = PluginFlags.pfNone;
				result["ProcessItem"] = plugin.ProcessItem(item, new Hashtable(), ref flags);
				// The item's properties are copied into the same table after the call, so their
				// ItemSchema keys sit beside Init, ProcessItem and Uninit.
				foreach (DictionaryEntry property in item.Properties)
					result[property.Key] = property.Value;
			}
			result["Uninit"] = plugin.Uninit();
			domain.SetData("result", result);
		}

		private static string[] Filed(string dir, string mailbox)
		{
			string folder = Path.Combine(dir, "store", mailbox, CAUGHT);
			// A folder that was never created counts as no files, so Assert.Empty holds for a
			// mailbox that received nothing.
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml") : new string[0];
		}

		[Fact]
		public void InitAndUninitWithTheExampleConfig()
		{
			string dir;
			Hashtable result = Run(EWSURL, -1, null, "sample.eml", out dir);
			Assert.Equal(true, result["Init"]);
			Assert.Equal(true, result["Uninit"]);
		}

		[Theory]
		[InlineData(EWSURL)]
		[InlineData("")]
		public void FilesTheMessageIntoEachMailbox(string ewsUrl)
		{
			string dir;
			Hashtable result = Run(ewsUrl, ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER | 0x100, "Inbox\\Spam\\Caught", "sample.eml", out dir, "a.smith@example.com", "bob@example.com");
			Assert.Equal(true, result["ProcessItem"]);
			Assert.Equal(0x100, result[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
			Assert.Equal(false, result[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
			byte[] sample = File.ReadAllBytes(Path.Combine(dir, "MiddleQueue", "sample.eml"));
			Assert.Equal(sample, File.ReadAllBytes(Assert.Single(Filed(dir, "alice@example.com"))));
			Assert.Equal(sample, File.ReadAllBytes(Assert.Single(Filed(dir, "bob@example.com"))));
		}

		[Fact]
		public void RecipientWithoutMailboxStaysAndTriggersGlobalAction()
		{
			string dir;
			Hashtable result = Run(EWSURL, ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER, "Inbox\\Spam\\Caught", "sample.eml", out dir, "nobody@example.com", "robert@example.com");
			Assert.Equal(true, result["ProcessItem"]);
			Assert.Equal(new string[] { "nobody@example.com" }, result[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST]);
			Assert.Equal(true, result[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
			Assert.Single(Filed(dir, "bob@example.com"));
			Assert.False(Directory.Exists(Path.Combine(dir, "store", "nobody@example.com")));
		}

		[Fact]
		public void MissingRawFileKeepsEveryRecipientAndTriggersGlobalAction()
		{
			string dir;
			Hashtable result = Run(EWSURL, ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER, "Inbox\\Spam\\Caught", "missing.eml", out dir, "a.smith@example.com", "bob@example.com");
			Assert.Equal(true, result["ProcessItem"]);
			// With no raw file nothing is filed and every recipient stays, already resolved
			// (a.smith becomes alice).
			Assert.Equal(new string[] { "alice@example.com", "bob@example.com" }, result[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST]);
			Assert.Equal(true, result[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
			Assert.Empty(Filed(dir, "bob@example.com"));
		}

		[Fact]
		public void SelfSignedCertificatesAreAcceptedForTheBoundHostOnly()
		{
			string dir;
			// In order: the bound host with a chain error is accepted, another host with the same
			// error is refused, and another host with no error is accepted.
			Assert.Equal(new bool[] { true, false, true }, (bool[])RunInNewDomain(ValidateCertificatesInDomain, out dir));
		}

		private static void ValidateCertificatesInDomain()
		{
			// Runs in its own domain because ServicePointManager's callback is static per domain,
			// so setting it here leaves the test domain's callback untouched.
			MTEFInfoClass mtef = new MTEFInfoClass();
			mtef.EWSUrl = "https://mail.example.com/EWS/Exchange.asmx";
			mtef.AllowSelfSignedCertificates = true;
			new WSBindingHelper(mtef).AutoDiscoverAndBind("alice@example.com");
			System.Net.Security.SslPolicyErrors chain = System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
			// Each call passes the request as sender and a null certificate and chain; only the
			// URL's host and the policy errors differ.
			AppDomain.CurrentDomain.SetData("result", new bool[] {
				System.Net.ServicePointManager.ServerCertificateValidationCallback(System.Net.WebRequest.Create(mtef.EWSUrl), null, null, chain),
				System.Net.ServicePointManager.ServerCertificateValidationCallback(System.Net.WebRequest.Create("https://other.example.net/"), null, null, chain),
				System.Net.ServicePointManager.ServerCertificateValidationCallback(System.Net.WebRequest.Create("https://other.example.net/"), null, null, System.Net.Security.SslPolicyErrors.None) });
		}

		[Theory]
		[InlineData(ItemSchema.MES_ACTION_MOVE_TO_EXCHANGE_FOLDER, " ", false)]
		[InlineData(ItemSchema.MES_ACTION_DELETE, "Inbox\\Spam\\Caught", true)]
		public void EmptyFolderOrNoMoveBitChangesNothing(int actions, string folder, bool expected)
		{
			string dir;
			Hashtable result = Run(EWSURL, actions, folder, "sample.eml", out dir, "a.smith@example.com");
			// A blank folder with the move bit makes ProcessItem answer false. A delete action
			// without the move bit answers true. In both cases the action is left unchanged, no
			// trigger key is set and nothing is filed.
			Assert.Equal(expected, result["ProcessItem"]);
			Assert.Equal(actions, result[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
			Assert.False(result.ContainsKey(ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION));
			Assert.Empty(Filed(dir, "alice@example.com"));
		}

		[Fact]
		public void FindFolderPathRules()
		{
			string dir;
			// Found folders give ids of the form mailbox/Top of Information Store/path, with
			// slashes. An eight-level path and a blank path give null, and the failed search must
			// not have created folder a.
			Assert.Equal(new string[] {
				"alice@example.com/Top of Information Store/Inbox",
				"alice@example.com/Top of Information Store/Archive/2026",
				null,
				null }, (string[])RunInNewDomain(FindFoldersInDomain, out dir));
			Assert.False(Directory.Exists(Path.Combine(dir, "store", "alice@example.com", "Top of Information Store", "a")));
		}

		// Runs the callback in a domain of its own (see NewDomain) and answers what it left as "result".
		private static object RunInNewDomain(CrossAppDomainDelegate callback, out string dir)
		{
			AppDomain domain = NewDomain(EWSURL, out dir);
			try
			{
				domain.DoCallBack(callback);
				return domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Theory]
		[InlineData("EXAMPLE\\svc-mtef")]
		[InlineData("svc-mtef@EXAMPLE")]
		public void ParseDomainAndUsernameTakesBothAccountForms(string account)
		{
			// Reflection writes the by-reference parameters back into args, so args[1] and args[2]
			// hold the domain and the user name after the call.
			object[] args = { account, null, null };
			MethodInfo parse = typeof(MTEFPlugin).GetMethod("ParseDomainAndUsername", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal(true, parse.Invoke(new MTEFPlugin(), args));
			Assert.Equal(new object[] { "EXAMPLE", "svc-mtef" }, new object[] { args[1], args[2] });
		}

		private static void FindFoldersInDomain()
		{
			MTEFInfoClass mtef = new MTEFInfoClass();
			mtef.EWSUrl = EWSURL;
			WSBindingHelper binding = new WSBindingHelper(mtef);
			binding.AutoDiscoverAndBind("alice@example.com");
			WSFindHelper find = new WSFindHelper(binding.Binding);
			string[] paths = { "Inbox", "Archive\\2026", "a\\b\\c\\d\\e\\f\\g\\h", " \\ " };
			string[] ids = new string[paths.Length];
			for (int i = 0; i < paths.Length; i++)
			{
				SelraNix.ML.QAS.Plugins.webref.FolderIdType id = find.FindFolder(paths[i]);
				ids[i] = id == null ? null : id.Id;
			}
			AppDomain.CurrentDomain.SetData("result", ids);
		}
	}
}
