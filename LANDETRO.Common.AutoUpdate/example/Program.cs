/*
 * Prepares a working folder for one engine with a revision file and a leftover temp file, then
 * runs an AuCore through Init, DoUpdate, GetStatus and Uninit in that order and prints what comes
 * back. All settings travel in one Hashtable keyed by PROPERTYID values. The program reads the
 * final-state entries back from that same table once DoUpdate returns.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using LANDETRO.Common.AutoUpdate;
using LANDETRO.Common.AutoUpdate.Base;

namespace AutoUpdateExample
{
	// Does the auto-update service's part: AuCore reads <this program>.plugins.xml beside the running program.
	class Program
	{
		static int Main(string[] args)
		{
			// Uses the folder of the running executable, not the current directory, so the work
			// folder is found beside the program wherever it is launched from.
			string rundir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			string workbase = Path.Combine(rundir, "work");
			string engineid = "engine1";
			string basename = "signatures";

			// Built from the same two values later passed as WORKINGDIRECTORYBASE and ENGINEID,
			// for example <rundir>/work/engine1.
			string enginedir = Path.Combine(workbase, engineid);
			Directory.CreateDirectory(Path.Combine(enginedir, "temp"));
			string versionfile = Path.Combine(enginedir, basename + "_current_revision.txt");
			// Written only when absent, so a revision file kept from an earlier run is left as it
			// is.
			if (!File.Exists(versionfile))
			{
				File.WriteAllText(versionfile, "[versiononfo]\r\npatchmethod=standard\r\n");
			}
			// The temp folder is counted again after the update, so the printed number shows
			// whether this file is still there.
			File.WriteAllText(Path.Combine(Path.Combine(enginedir, "temp"), "part.tmp"), "partial download");

			AuCore aucore = new AuCore();
			bool init = aucore.Init();
			Console.WriteLine("Init: " + init);
			// A failed Init ends the program with exit code 1 before DoUpdate is reached.
			if (!init)
			{
				return 1;
			}

			Hashtable parm = new Hashtable();
			parm[PROPERTYID.ENGINEID] = engineid;
			parm[PROPERTYID.WORKINGDIRECTORYBASE] = workbase;
			parm[PROPERTYID.BASENAME] = basename;
			parm[PROPERTYID.CHECKUPDATES] = true;
			parm[PROPERTYID.REMOTEPATH] = "http://localhost/autoupdate";
			parm[PROPERTYID.USER] = "updateuser";
			parm[PROPERTYID.PASSWORD] = "updatepassword";
			parm[PROPERTYID.PROXYENABLED] = false;
			parm[PROPERTYID.PROXYESERVER] = "localhost";
			parm[PROPERTYID.PROXYPORT] = 8080;
			parm[PROPERTYID.PROXYAUTHENABLED] = false;
			parm[PROPERTYID.PROXYUSER] = "";
			parm[PROPERTYID.PROXYPW] = "";
			parm[PROPERTYID.DIFFERENTIALUPDATE] = true;
			parm[PROPERTYID.LICENSEKEY] = "";
			parm[PROPERTYID.ADMINISTRATOREMAIL] = "admin@localhost";

			aucore.DoUpdate(ref parm);

			Console.WriteLine("LICENSEFINALSTATE: " + parm[PROPERTYID.LICENSEFINALSTATE]);
			Console.WriteLine("DOWNLOADFINALSTATE: " + parm[PROPERTYID.DOWNLOADFINALSTATE]);
			Console.WriteLine("DIFFFINALSTATE: " + parm[PROPERTYID.DIFFFINALSTATE]);
			Console.WriteLine("UPDATEFINALSTATE: " + parm[PROPERTYID.UPDATEFINALSTATE]);
			Console.WriteLine("AUCOREFINALSTATE: " + parm[PROPERTYID.AUCOREFINALSTATE]);
			Console.WriteLine("AUCOREFINALSTATEERROR: " + parm[PROPERTYID.AUCOREFINALSTATEERROR]);

			Hashtable status = aucore.GetStatus();
			// The foreach and the cast expect string keys and ENGINESTATE values; any other type
			// throws InvalidCastException.
			foreach (string id in status.Keys)
			{
				Console.WriteLine("GetStatus: " + id + " " + ((ENGINESTATE)status[id]).updatestate);
			}
			Console.WriteLine("files in temp: " + Directory.GetFiles(Path.Combine(enginedir, "temp")).Length);

			aucore.Uninit();
			return 0;
		}
	}
}
