/*
 * Plain holder of host, credentials, domain, switches and local domains; only the four-argument
 * constructor creates the localdomains list, so after the parameterless one it stays null.
 */
using System.Collections;

namespace SelraNix.ML.AST.WdPFolders.Core
{
	public class PFTSettingsBase
	{
		public string host;
		public string username;
		public string password;
		public string domain;
		public bool enabled;
		public int timeout;
		public int select_pf;
		public ArrayList localdomains;

		public PFTSettingsBase()
		{
		}
		public PFTSettingsBase(string host,string user,string pass,string domain)
		{
			this.host=host;
			this.username=user;
			this.password=pass;
			this.domain=domain;
			this.localdomains=new ArrayList();
		}
	}
}
