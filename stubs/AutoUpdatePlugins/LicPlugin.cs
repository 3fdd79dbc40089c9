// Stand-in for the licence plug-in and the licence server behind it: it always refuses.
using System;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;

namespace AutoUpdatePlugins
{
	public class LicPlugin : IAUPlugin
	{
		public bool Init()
		{
			Console.WriteLine("LicPlugin: Init");
			return true;
		}

		public void Uninit()
		{
			Console.WriteLine("LicPlugin: Uninit");
		}

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			Console.WriteLine("LicPlugin: licence refused for engine " + parm[PROPERTYID.ENGINEID]);
			parm[PROPERTYID.LICENSEFINALSTATE] = LICENSEFINALSTATE.LICENSEFINALSTATE_FAILURE;
		}
	}
}
