using System;
using System.Collections;

namespace LANDETRO.Common.AutoUpdate.Base
{
	// a licence, download, update or notify plug-in loaded by the auto-update core
	public interface IAUPlugin
	{
		bool Init();
		void Uninit();
		void DoWork(Hashtable parm, IAUCoreContext aucore);
	}
}
