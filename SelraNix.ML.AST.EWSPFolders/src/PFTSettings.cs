/*
 * Holds settings filled by ConfigDB.loadSettings, which starts from the defaults the parameterless
 * constructor sets.
 */
using System.Collections;
using SelraNix.ML.AST.WdPFolders.Core;

namespace SelraNix.ML.AST.EWSPFolders
{
	internal class PFTSettings:PFTSettingsBase
	{
		public PFTSettings()
		{
			host="http://127.0.0.1/EWS/exchange.asmx";
			username=string.Empty;
			password=string.Empty;
			domain=string.Empty;
			enabled=false;
			timeout=1000;
			select_pf=-1;
			localdomains=new ArrayList();
		}
		public PFTSettings(string host,string user,string pass,string domain):base(host,user,pass,domain)
		{
		}

		/// <summary>
		/// Returns true only when enabled is set and select_pf equals 4, so the defaults (false,
		/// -1) give false.
		/// </summary>
		public bool isEnabled()
		{
			if(enabled && select_pf==4)
				return true;
			else
				return false;
		}
	}
}
