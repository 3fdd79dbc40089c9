// Stand-in for the notify plug-in of the auto-update core: it prints the final states it is handed.
using System;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;

namespace AutoUpdatePlugins
{
	public class NotifyPlugin : IAUPlugin
	{
		public bool Init()
		{
			Console.WriteLine("NotifyPlugin: Init");
			return true;
		}

		public void Uninit()
		{
			Console.WriteLine("NotifyPlugin: Uninit");
		}

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			Console.WriteLine("NotifyPlugin: engine " + parm[PROPERTYID.ENGINEID] + ", to " + parm[PROPERTYID.ADMINISTRATOREMAIL]);
			Console.WriteLine("NotifyPlugin:   " + parm[PROPERTYID.LICENSEFINALSTATE]);
			Console.WriteLine("NotifyPlugin:   " + parm[PROPERTYID.DOWNLOADFINALSTATE]);
			Console.WriteLine("NotifyPlugin:   " + parm[PROPERTYID.DIFFFINALSTATE]);
			Console.WriteLine("NotifyPlugin:   " + parm[PROPERTYID.UPDATEFINALSTATE]);
		}
	}
}
