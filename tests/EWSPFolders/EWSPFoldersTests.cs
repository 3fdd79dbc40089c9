using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Mono.Data.Sqlite;
using SelraNix.ML.AST.EWSPFolders;
using SelraNix.ML.AST.EWSPFolders.EWS;
using Xunit;

namespace Tests.EWSPFolders
{
	public class ConfigDBTests
	{
		// A config database made from the part's schema, with one settings row and the spam filter's row.
		private static string NewDatabase(bool enabled, int selectPf)
		{
			string dbpath = Path.Combine(Path.GetTempPath(), "ewspf-" + Guid.NewGuid().ToString("N") + ".mdb");
			Execute(dbpath, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigDB.sql")));
			// The inserts give no column list, so the values go in the schema's column order: URL,
			// user, password, domain, enabled flag, timeout, then select_pf.
			Execute(dbpath, "INSERT INTO antispam2_pftraining VALUES (?, ?, ?, ?, ?, ?, ?)", "http://localhost/EWS/exchange.asmx", "trainer", "pw", "CORP", enabled, 3000, selectPf);
			Execute(dbpath, "INSERT INTO antispam2_localdomains VALUES (?)", "corp.example");
			Execute(dbpath, "INSERT INTO antispam2_spamfilter VALUES (?, ?)", "ham.tok", "spam.tok");
			return dbpath;
		}

		/// <summary>
		/// Opens a new connection per call and binds the values to the ? marks in order. A
		/// statement that returns no row makes ExecuteScalar give null, which Convert.ToInt64 turns
		/// into 0.
		/// </summary>
		internal static long Execute(string dbpath, string sql, params object[] values)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + dbpath + ";Version=3"))
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				connection.Open();
				foreach (object value in values)
				{
					command.Parameters.Add(new SqliteParameter { Value = value });
				}
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// isEnabled is expected to be true only when the flag is set and select_pf is 4; the flag
		/// alone or 4 alone gives false.
		/// </summary>
		[Theory]
		[InlineData(true, 4, true)]
		[InlineData(true, 3, false)]
		[InlineData(false, 4, false)]
		public void LoadSettingsAndIsEnabled(bool enabled, int selectPf, bool expected)
		{
			PFTSettings settings = new ConfigDB(NewDatabase(enabled, selectPf)).loadSettings();
			Assert.Equal(new object[] { "http://localhost/EWS/exchange.asmx", "trainer", "pw", "CORP", 3000, selectPf },
				new object[] { settings.host, settings.username, settings.password, settings.domain, settings.timeout, settings.select_pf });
			Assert.Equal(new ArrayList { "corp.example" }, settings.localdomains);
			Assert.Equal(expected, settings.isEnabled());
		}

		[Fact]
		public void AddWhitelistAndBlacklistAddRows()
		{
			string dbpath = NewDatabase(true, 4);
			ConfigDB db = new ConfigDB(dbpath);
			Assert.True(db.addWhitelist("a@partner.example", 1));
			Assert.True(db.addWhitelist("partner.example", 2));
			// Adding the same domain with the same type again answers false and adds no row, so
			// the whitelist holds two rows after three calls.
			Assert.False(db.addWhitelist("partner.example", 2));
			Assert.True(db.addBlacklist("b@bulk.example", 1));
			Assert.True(db.addBlacklist("bulk.example", 2));
			Assert.Equal(2, Execute(dbpath, "SELECT COUNT(*) FROM antispam2_whitelist"));
			Assert.Equal(1, Execute(dbpath, "SELECT COUNT(*) FROM antispam2_blacklist WHERE url = ? AND type = ?", "bulk.example", 2));
		}

		[Fact]
		public void AntispamSettingsAnswersTokenFiles()
		{
			Hashtable settings = new ConfigDB(NewDatabase(true, 4)).antispamSettings();
			Assert.Equal("ham.tok", settings["hamfile"]);
			Assert.Equal("spam.tok", settings["spamfile"]);
		}
	}

	public class EWSUtilTests : IDisposable
	{
		private ExchangeServiceBinding m_binding = EWSUtil.GetExchangeServerBinding("http://localhost/EWS/exchange.asmx", "trainer", "pw", "CORP");
		private string m_folderPath;
		private BaseFolderType m_folder;

		// A public folder Training-<guid>/Spam-<guid> in the Exchange stand-in's store, holding one mail.
		public EWSUtilTests()
		{
			string root = ConfigurationManager.AppSettings["ExchangeStorePath"] ?? Environment.GetEnvironmentVariable("ExchangeStorePath");
			// Without a configured store, a folder in the temp path is used and set in the
			// environment, so later tests in this process take the same root.
			if (root == null)
			{
				root = Path.Combine(Path.GetTempPath(), "ewspf-store");
				Environment.SetEnvironmentVariable("ExchangeStorePath", root);
			}
			string name = "Spam-" + Guid.NewGuid().ToString("N");
			// Path.Combine drops the base directory when root is absolute, so only a relative root
			// is resolved against it.
			m_folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root, "Public Folders", "Training-" + Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(m_folderPath);
			File.WriteAllText(Path.Combine(m_folderPath, "a.eml"), "From: Deals <deals@bulk.example>\r\nMessage-ID: <1@bulk.example>\r\n\r\nBuy now\r\n");
			string rootId = EWSUtil.GetRootFolderId(m_binding, DistinguishedFolderIdNameType.publicfoldersroot);
			// A name that exists nowhere must give null from a deep search before the real folder
			// is looked up.
			Assert.Null(EWSUtil.GetFolder(m_binding, rootId, "Ham-" + name, FolderQueryTraversalType.Deep));
			m_folder = EWSUtil.GetFolder(m_binding, rootId, name, FolderQueryTraversalType.Deep);
		}

		public void Dispose()
		{
			// Deletes the Training-<guid> parent, which takes the Spam folder and its mail with
			// it.
			Directory.Delete(Path.GetDirectoryName(m_folderPath), true);
		}

		private bool Sync(ref string state, out List<ItemType> created, out List<ItemIdType> deleted)
		{
			List<ItemType> updated;
			ItemResponseShapeType shape = new ItemResponseShapeType();
			shape.BaseShape = DefaultShapeNamesType.IdOnly;
			// Asks for the IdOnly shape and at most 10 changes per call. An empty state asks for
			// everything in the folder, and the new state comes back through state.
			return EWSUtil.SyncFolderItemsWithChange(m_binding, m_folder.FolderId, ref state, shape, out created, out updated, out deleted, 10);
		}

		[Fact]
		public void FindsFolderSyncsAndGetsItemsWithSender()
		{
			string state = string.Empty;
			List<ItemType> created;
			List<ItemIdType> deleted;
			Assert.True(Sync(ref state, out created, out deleted));
			ItemType item = Assert.Single(EWSUtil.GetItem(m_binding, created).Values);
			Assert.Contains(item.ExtendedProperty, p => p.ExtendedFieldURI.PropertyTag == "0x0C1F" && (string)p.Item == "deals@bulk.example");
			Assert.Contains(item.InternetMessageHeaders, h => h.HeaderName == "Message-ID" && h.Value == "<1@bulk.example>");
		}

		[Fact]
		public void SyncWithoutChangesKeepsStateAndDeletedItemComesBack()
		{
			string state = string.Empty;
			List<ItemType> created;
			List<ItemIdType> deleted;
			Sync(ref state, out created, out deleted);
			string first = state;
			Assert.True(Sync(ref state, out created, out deleted));
			Assert.Equal(first, state);
			// An unchanged folder keeps the state and reports created as null, not as an empty
			// list.
			Assert.Null(created);

			File.Delete(Path.Combine(m_folderPath, "a.eml"));
			Assert.True(Sync(ref state, out created, out deleted));
			// Deleting the file shows up as one deleted id, made of the folder id, a slash and the
			// file name.
			Assert.Equal(m_folder.FolderId.Id + "/a.eml", Assert.Single(deleted).Id);
		}
	}
}
