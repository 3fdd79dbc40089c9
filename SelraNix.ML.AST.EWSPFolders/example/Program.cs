using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using SelraNix.ML.AST.EWSPFolders;
using SelraNix.ML.AST.EWSPFolders.EWS;
using Stubs.Exchange;

namespace SelraNix.ML.AST.EWSPFolders.Example
{
	class Program
	{
		static void Main(string[] args)
		{
			string work = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory(Path.Combine(work, "Data"));
			string dbpath = Path.Combine(work, "Data", "config.mdb");
			// Rebuilt on every run, so the white/blacklist calls below see only what the schema
			// and the seed rows put there.
			CreateConfigDB(dbpath);

			ConfigDB db = new ConfigDB(dbpath);
			PFTSettings settings = db.loadSettings();
			Console.WriteLine("loadSettings: host={0} user={1} domain={2} timeout={3} localdomains={4} isEnabled={5}",
				settings.host, settings.username, settings.domain, settings.timeout,
				string.Join(",", (string[])settings.localdomains.ToArray(typeof(string))), settings.isEnabled());

			Console.WriteLine("addWhitelist(friend@partner.example, 1): {0}", db.addWhitelist("friend@partner.example", 1));
			Console.WriteLine("addWhitelist(partner.example, 2): {0}", db.addWhitelist("partner.example", 2));
			// Repeats the previous call with the same url and type, so the output shows what a
			// duplicate entry returns.
			Console.WriteLine("addWhitelist(partner.example, 2) again: {0}", db.addWhitelist("partner.example", 2));
			Console.WriteLine("addBlacklist(spammer@bulk.example, 1): {0}", db.addBlacklist("spammer@bulk.example", 1));
			Console.WriteLine("addBlacklist(bulk.example, 2): {0}", db.addBlacklist("bulk.example", 2));
			PrintRows(dbpath, "antispam2_whitelist");
			PrintRows(dbpath, "antispam2_blacklist");

			Hashtable antispam = db.antispamSettings();
			Console.WriteLine("antispamSettings: hamfile={0} spamfile={1}", antispam["hamfile"], antispam["spamfile"]);

			// The Exchange stand-in's store: public folder "Spam Training" with "Spam" (two mails) and "Not Spam".
			MailboxStore store = new MailboxStore();
			string publicFolders = store.GetDistinguishedFolderId(null, MailboxStore.PUBLICFOLDERSROOT);
			// Removing a folder tree left by an earlier run keeps its mails out of the counts the
			// syncs print.
			if (Directory.Exists(Path.Combine(store.Root, publicFolders, "Spam Training")))
			{
				Directory.Delete(Path.Combine(store.Root, publicFolders, "Spam Training"), true);
			}
			string training = store.CreateFolder(publicFolders, "Spam Training");
			string spam = store.CreateFolder(training, "Spam");
			store.CreateFolder(training, "Not Spam");
			store.CreateItem(spam, File.ReadAllBytes(Path.Combine(work, "data", "offer.eml")));
			store.CreateItem(spam, File.ReadAllBytes(Path.Combine(work, "data", "prize.eml")));

			ExchangeServiceBinding binding = EWSUtil.GetExchangeServerBinding(settings.host, settings.username, settings.password, settings.domain);
			Console.WriteLine("GetExchangeServerBinding: Url={0} UserAgent={1} Version={2}", binding.Url, binding.UserAgent, binding.RequestServerVersionValue.Version);
			string root = EWSUtil.GetRootFolderId(binding, DistinguishedFolderIdNameType.publicfoldersroot);
			Console.WriteLine("GetRootFolderId(publicfoldersroot): {0}", root);
			BaseFolderType folder = EWSUtil.GetFolder(binding, root, "spam", FolderQueryTraversalType.Deep);
			Console.WriteLine("GetFolder(root, spam, Deep): {0} ({1})", folder.DisplayName, folder.FolderId.Id);
			Console.WriteLine("GetFolder(root, Ham, Deep): {0}", EWSUtil.GetFolder(binding, root, "Ham", FolderQueryTraversalType.Deep) == null ? "null" : "found");

			// The state is passed by ref, so the second Sync starts from the state the first one
			// left, with pills.eml filed in between.
			string syncState = string.Empty;
			Sync(binding, folder, ref syncState);
			store.CreateItem(folder.FolderId.Id, File.ReadAllBytes(Path.Combine(work, "data", "pills.eml")));
			Console.WriteLine("filed pills.eml into {0}", folder.FolderId.Id);
			Sync(binding, folder, ref syncState);
		}

		/// <summary>
		/// Asks for changes with ID-only item shapes and prints the counts, treating a null list as
		/// zero. Only the created items are then loaded through GetItem; updated and deleted items
		/// are only counted.
		/// </summary>
		static void Sync(ExchangeServiceBinding binding, BaseFolderType folder, ref string syncState)
		{
			ItemResponseShapeType shape = new ItemResponseShapeType();
			shape.BaseShape = DefaultShapeNamesType.IdOnly;
			List<ItemType> created;
			List<ItemType> updated;
			List<ItemIdType> deleted;
			bool last = EWSUtil.SyncFolderItemsWithChange(binding, folder.FolderId, ref syncState, shape, out created, out updated, out deleted, 10);
			Console.WriteLine("SyncFolderItemsWithChange: {0}, created {1}, updated {2}, deleted {3}", last,
				created == null ? 0 : created.Count, updated == null ? 0 : updated.Count, deleted == null ? 0 : deleted.Count);
			if (created == null)
			{
				return;
			}
			foreach (ItemType item in EWSUtil.GetItem(binding, created).Values)
			{
				string sender = null;
				string messageId = null;
				// When a tag occurs more than once, the last occurrence wins. A missing tag leaves
				// its value null, which prints as an empty field.
				foreach (ExtendedPropertyType property in item.ExtendedProperty)
				{
					if (property.ExtendedFieldURI.PropertyTag == "0x0C1F")
					{
						sender = (string)property.Item;
					}
					if (property.ExtendedFieldURI.PropertyTag == "0x1035")
					{
						messageId = (string)property.Item;
					}
				}
				// The u format does not convert time zones, so the value is made UTC first; for
				// example, 10:00 local time at UTC+2 prints as 08:00:00Z.
				Console.WriteLine("  GetItem: sender={0} Message-ID={1} received={2:u} headers={3}", sender, messageId,
					item.DateTimeReceived.ToUniversalTime(), item.InternetMessageHeaders.Length);
			}
		}

		/// <summary>
		/// File.Delete does not throw when the file is missing, so a first run works too.
		/// </summary>
		static void CreateConfigDB(string dbpath)
		{
			File.Delete(dbpath);
			string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigDB.sql"));
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + dbpath + ";Version=3"))
			{
				connection.Open();
				Execute(connection, schema);
				// With no column list, the seven values fill the columns in the order ConfigDB.sql
				// declares them.
				Execute(connection, "INSERT INTO antispam2_pftraining VALUES (?, ?, ?, ?, ?, ?, ?)",
					"http://localhost/EWS/exchange.asmx", "pftrainer", "secret", "CORP", true, 5000, 4);
				Execute(connection, "INSERT INTO antispam2_localdomains VALUES (?)", "corp.example");
				Execute(connection, "INSERT INTO antispam2_spamfilter VALUES (?, ?)", "ham.tok", "spam.tok");
			}
		}

		/// <summary>
		/// Parameters have no names, so each value binds to a ? placeholder by position: the first
		/// value to the first ?, and so on.
		/// </summary>
		static void Execute(SqliteConnection connection, string sql, params object[] values)
		{
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				foreach (object value in values)
				{
					command.Parameters.Add(new SqliteParameter { Value = value });
				}
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The table name is concatenated into the SQL, so only the fixed names from Main go here.
		/// SQLite returns integers as 64-bit, hence GetInt64.
		/// </summary>
		static void PrintRows(string dbpath, string table)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + dbpath + ";Version=3"))
			{
				connection.Open();
				using (SqliteCommand command = new SqliteCommand("SELECT url, type FROM " + table, connection))
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						Console.WriteLine("  {0}: {1} (type {2})", table, reader.GetString(0), reader.GetInt64(1));
					}
				}
			}
		}
	}
}
