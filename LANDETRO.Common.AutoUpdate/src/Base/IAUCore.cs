using System;
using System.Collections;

namespace LANDETRO.Common.AutoUpdate.Base
{
	// the auto-update core as its host (the auto-update service) calls it
	public interface IAUCore
	{
		void UpdateState(string strEngineID, UPDATESTATE state, object extra_parm);
		void DoUpdate(ref Hashtable parm);
		Hashtable GetStatus();
	}

	// the auto-update core as the plug-ins are handed it
	public interface IAUCoreContext
	{
		bool Init();
		void Uninit();
	}
}
