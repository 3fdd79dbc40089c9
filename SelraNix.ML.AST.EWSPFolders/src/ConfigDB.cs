/*
 * Reads and writes configuration held in a Jet database through OLE DB. The constructor builds one
 * connection string, and every method either passes it to ConfigDBUtilities or opens its own
 * connection with it.
 */
using System.Data;
using System.Data.OleDb;
using System.Collections;
using SelraNix.ML.AST.WdPFolders.Core;

namespace SelraNix.ML.AST.EWSPFolders
{
	internal class ConfigDB
	{
		private string connectionstring;
		public ConfigDB(string dbpath)
		{
			connectionstring = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;",dbpath);
		}

		public PFTSettings loadSettings()
		{
			PFTSettings pftsettings = new PFTSettings();
			ConfigDBUtilities.LoadSettings(pftsettings,connectionstring);

			return pftsettings;
		}
		public bool addWhitelist(string url,int type)
		{
			return ConfigDBUtilities.AddWhitelist(url,type,connectionstring);
		}
		public bool addBlacklist(string url,int type)
		{
			return ConfigDBUtilities.AddBlacklist(url,type,connectionstring);
		}
		public Hashtable antispamSettings()
		{
			Hashtable settings=new Hashtable();

			OleDbConnection dbConnection = new OleDbConnection(connectionstring);
			OleDbCommand dbCommand = new OleDbCommand();
			dbCommand.Connection = dbConnection;

			dbCommand.CommandText="SELECT ham_tok_file, spam_tok_file FROM antispam2_spamfilter";
			OleDbDataReader mydr = null;
			try
			{
				dbConnection.Open();
				mydr =  dbCommand.ExecuteReader();

				while(mydr.Read())
				{
					// Hashtable.Add throws on a repeated key, so a second row in
					// antispam2_spamfilter makes this method throw, while an empty table returns
					// an empty Hashtable.
					settings.Add("hamfile",mydr.GetString(0));
					settings.Add("spamfile",mydr.GetString(1));
				}
			}
			finally
			{
				// This runs whether or not the query threw, and mydr is still null if Open or
				// ExecuteReader failed, hence the check.
				if (mydr != null)
					mydr.Dispose();
				dbConnection.Close();
				dbConnection.Dispose();
			}
			
			return settings;
		}
	}
}
