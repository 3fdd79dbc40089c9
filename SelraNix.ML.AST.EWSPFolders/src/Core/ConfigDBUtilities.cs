/*
 * Reads the public-folder training settings and the local domains from the configuration database
 * over OLE DB, and adds url/type entries to the whitelist or blacklist table unless the same pair
 * is already there. Each call opens its own connection and closes it in finally. Exceptions are
 * traced under CATEGORY and not rethrown.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;

namespace SelraNix.ML.AST.WdPFolders.Core
{
	public class ConfigDBUtilities
	{
		private const string CATEGORY = "AST.PFTraining";

		public static void LoadSettings(PFTSettingsBase settings,string connectionString)
		{
			OleDbConnection dbConnection = new OleDbConnection(connectionString);
			try
			{
				OleDbCommand dbCommand = new OleDbCommand();
				dbCommand.Connection = dbConnection;
				dbCommand.CommandText="SELECT host, username, password, domain, enabled, timeout, select_pf FROM antispam2_pftraining";
				dbConnection.Open();
				OleDbDataReader mydr = dbCommand.ExecuteReader();
				// Only the first row is used; with no row, the settings keep their previous
				// values.
				if(mydr.Read())
				{
					settings.host=mydr.GetString(0);
					settings.username=mydr.GetString(1);
					settings.password=mydr.GetString(2);
					settings.domain=mydr.GetString(3);
					settings.enabled=mydr.GetBoolean(4);
					settings.timeout=mydr.GetInt32(5);
					settings.select_pf=mydr.GetInt32(6);
				}
				// The same command is reused, so this reader must be closed before the next
				// ExecuteReader.
				mydr.Dispose();

				dbCommand.CommandText="SELECT domain FROM antispam2_localdomains";
				mydr = dbCommand.ExecuteReader();
				while(mydr.Read())
				{
					// Domains are appended to the list, so loading into the same settings object
					// twice lists each domain twice.
					settings.localdomains.Add(mydr.GetString(0));
				}
				mydr.Dispose();
			}
			catch(Exception ex)
			{
				Trace.WriteLine("LoadSettings failed: "+ex.Message,CATEGORY);
			}
			finally
			{
				dbConnection.Close();
				dbConnection.Dispose();
			}
		}
		public static bool AddWhitelist(string url,int type,string connectionString)
		{
			return AddEntry("antispam2_whitelist",url,type,connectionString);
		}
		public static bool AddBlacklist(string url,int type,string connectionString)
		{
			return AddEntry("antispam2_blacklist",url,type,connectionString);
		}

		private static bool AddEntry(string table,string url,int type,string connectionString)
		{
			OleDbConnection dbConnection = new OleDbConnection(connectionString);
			try
			{
				OleDbCommand dbCommand = new OleDbCommand();
				dbCommand.Connection = dbConnection;
				dbCommand.CommandText="SELECT COUNT(*) FROM "+table+" WHERE url = ? AND type = ?";
				dbCommand.Parameters.AddWithValue("@url",url);
				dbCommand.Parameters.AddWithValue("@type",type);
				dbConnection.Open();
				if(Convert.ToInt32(dbCommand.ExecuteScalar())>0)
				{
					Trace.WriteLine(url+" is already in "+table,CATEGORY);
					return false;
				}
				dbCommand.CommandText="INSERT INTO "+table+" (url, type) VALUES (?, ?)";
				return dbCommand.ExecuteNonQuery()==1;
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Adding "+url+" to "+table+" failed: "+ex.Message,CATEGORY);
				return false;
			}
			finally
			{
				dbConnection.Close();
				dbConnection.Dispose();
			}
		}
	}
}
