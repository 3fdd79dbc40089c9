// Stand-in for the update plug-in of the auto-update core; never reached while the licence is refused.
using System;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;

namespace AutoUpdatePlugins
{
	public class UpdatePlugin : IAUPlugin
	{
		public bool Init()
		{
			Console.WriteLine("UpdatePlugin: Init");
			return true;
		}

		public void Uninit()
		{
			Console.WriteLine("UpdatePlugin: Uninit");
		}

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			Console.WriteLine("UpdatePlugin: DoWork");
		}
	}
}
