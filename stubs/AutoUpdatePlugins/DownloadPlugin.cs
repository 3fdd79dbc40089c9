// Stand-in for the download plug-in of the auto-update core; never reached while the licence is refused.
using System;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;

namespace AutoUpdatePlugins
{
	public class DownloadPlugin : IAUPlugin
	{
		public bool Init()
		{
			Console.WriteLine("DownloadPlugin: Init");
			return true;
		}

		public void Uninit()
		{
			Console.WriteLine("DownloadPlugin: Uninit");
		}

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			Console.WriteLine("DownloadPlugin: DoWork");
		}
	}
}
