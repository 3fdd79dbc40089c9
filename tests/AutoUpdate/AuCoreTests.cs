/*
 * Tests an auto-update core in two ways. A shared fixture runs the example program once under a
 * copy of the current runtime, and the job tests only search the text it printed for plugin calls,
 * final states and status lines. The rule tests call AuCore directly in this process with a table
 * from Parm, then check the states it answers, the version files on disk and the mutex name.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LANDETRO.Common.AutoUpdate;
using LANDETRO.Common.AutoUpdate.Base;
using Xunit;

namespace Tests.AutoUpdate
{
	// Runs the example once as the README does: a runtime copy named after it, its plugins.xml beside the copy.
	public class ExampleRun : IDisposable
	{
		/// <summary>
		/// A fresh temporary folder per fixture. The fixture is made once for the whole
		/// AuCoreJobTests class, so all of its tests read the same run and the folder is deleted
		/// once at the end.
		/// </summary>
		public string Dir = Path.Combine(Path.GetTempPath(), "autest-" + Guid.NewGuid().ToString("N"));
		public string Output;

		public ExampleRun()
		{
			string exedir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "AutoUpdateExample");
			Directory.CreateDirectory(Dir);
			string runtime = Path.Combine(Dir, "AutoUpdateExample");
			File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
			File.Copy(Path.Combine(exedir, "AutoUpdateExample.plugins.xml"), runtime + ".plugins.xml");
			ProcessStartInfo psi = new ProcessStartInfo(runtime, "\"" + Path.Combine(exedir, "AutoUpdateExample.exe") + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			// MONO_IOMAP makes Mono accept Windows-style paths with backslashes and any letter
			// case. MONO_REGISTRY_PATH keeps the registry Mono emulates inside Dir, so it
			// disappears with Dir.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			using (Process p = Process.Start(psi))
			{
				// All output is read before WaitForExit, because waiting first could block once
				// the pipe buffer fills.
				Output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}

	public class AuCoreJobTests : IClassFixture<ExampleRun>
	{
		private ExampleRun m_run;

		public AuCoreJobTests(ExampleRun run)
		{
			m_run = run;
		}

		[Fact]
		public void Init_LoadsAndInitialisesTheFourPlugins()
		{
			// Carriage returns are dropped so the expected lines, joined with \n, match on either
			// line ending.
			Assert.Contains("LicPlugin: Init\nInit: True", m_run.Output.Replace("\r", ""));
			Assert.Contains("DownloadPlugin: Init\nUpdatePlugin: Init\nNotifyPlugin: Init", m_run.Output.Replace("\r", ""));
		}

		[Fact]
		public void Init_WithoutPluginsConfig_ReturnsFalse()
		{
			Assert.False(new AuCore().Init());
		}

		[Fact]
		public void DoUpdate_LicenceRefused_FailsEngineNotifiesAndEmptiesTemp()
		{
			Assert.Contains("NotifyPlugin:   LICENSEFINALSTATE_FAILURE", m_run.Output);
			// The core's own final state is SUCCESS even though the licence check failed, and
			// neither the download nor the update plugin did any work.
			Assert.Contains("AUCOREFINALSTATE: AUCOREFINALSTATE_SUCCESS", m_run.Output);
			Assert.DoesNotContain("DownloadPlugin: DoWork", m_run.Output);
			Assert.DoesNotContain("UpdatePlugin: DoWork", m_run.Output);
			// GetFileSystemEntries throws on a missing folder, so the temp folder must exist and
			// be empty.
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(m_run.Dir, "work", "engine1", "temp")));
		}

		[Fact]
		public void DoUpdate_ParameterMissing_FailsAndRunsNothing()
		{
			AuCore aucore = new AuCore();
			Hashtable parm = AuCoreRuleTests.Parm(@"C:\Work\AU");
			// With one required key gone, DoUpdate fails before the licence check: the licence
			// state stays UNKNOWN and no engine status is recorded.
			parm.Remove(PROPERTYID.ADMINISTRATOREMAIL);
			aucore.DoUpdate(ref parm);
			Assert.Equal(AUCOREFINALSTATE.AUCOREFINALSTATE_FAILURE, parm[PROPERTYID.AUCOREFINALSTATE]);
			Assert.Equal(LICENSEFINALSTATE.LICENSEFINALSTATE_UNKNOWN, parm[PROPERTYID.LICENSEFINALSTATE]);
			Assert.Empty(aucore.GetStatus());
		}

		[Fact]
		public void GetStatus_AfterDoUpdate_ReturnsTheEngineState()
		{
			Assert.Contains("GetStatus: engine1 UPDATESTATE_FAILURE", m_run.Output);
		}

		[Fact]
		public void Uninit_ClosesThePlugins()
		{
			Assert.Contains("LicPlugin: Uninit\nDownloadPlugin: Uninit\nUpdatePlugin: Uninit\nNotifyPlugin: Uninit", m_run.Output.Replace("\r", ""));
		}
	}

	// The rules DoUpdate rests on behind the licence check, which no test passes.
	public class AuCoreRuleTests
	{
		/// <summary>
		/// Fills every key the tests rely on: engine Eng1, the given base folder and base name sig,
		/// plus thirteen keys with empty values. A test removes one of them to make the table
		/// incomplete.
		/// </summary>
		internal static Hashtable Parm(string workbase)
		{
			Hashtable parm = new Hashtable();
			parm[PROPERTYID.ENGINEID] = "Eng1";
			parm[PROPERTYID.WORKINGDIRECTORYBASE] = workbase;
			parm[PROPERTYID.BASENAME] = "sig";
			foreach (PROPERTYID id in new PROPERTYID[] { PROPERTYID.CHECKUPDATES, PROPERTYID.REMOTEPATH, PROPERTYID.USER, PROPERTYID.PASSWORD,
				PROPERTYID.PROXYENABLED, PROPERTYID.PROXYESERVER, PROPERTYID.PROXYPORT, PROPERTYID.PROXYAUTHENABLED, PROPERTYID.PROXYUSER,
				PROPERTYID.PROXYPW, PROPERTYID.DIFFERENTIALUPDATE, PROPERTYID.LICENSEKEY, PROPERTYID.ADMINISTRATOREMAIL })
			{
				parm[id] = "";
			}
			return parm;
		}

		[Fact]
		public void VersionFile_MovesToTmpAndBackWithFreshCheckedCopy()
		{
			string workbase = Path.Combine(Path.GetTempPath(), "autest-" + Guid.NewGuid().ToString("N"));
			string file = Path.Combine(workbase, "Eng1", "sig_current_revision.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "old");
			File.WriteAllText(file + ".checked", "stale");
			try
			{
				AuCore aucore = new AuCore();
				// renameversionfile must remove both the version file and its stale .checked copy.
				// updateversionfile then moves the .tmp into place and writes a new .checked copy,
				// so both read "new".
				aucore.renameversionfile(Parm(workbase));
				Assert.False(File.Exists(file));
				Assert.False(File.Exists(file + ".checked"));
				File.WriteAllText(file + ".tmp", "new");
				aucore.updateversionfile(Parm(workbase));
				Assert.False(File.Exists(file + ".tmp"));
				Assert.Equal("new", File.ReadAllText(file));
				Assert.Equal("new", File.ReadAllText(file + ".checked"));
			}
			finally
			{
				Directory.Delete(workbase, true);
			}
		}

		[Fact]
		public void MutexName_JoinsBaseAndEngineWithBars()
		{
			// Backslashes become bars and the engine id follows after one more bar: C:\Work\AU
			// plus Eng1 gives C:|Work|AU|Eng1.
			Assert.Equal("C:|Work|AU|Eng1", new AuCore().get_mtx_name(Parm(@"C:\Work\AU")));
		}

		[Fact]
		public void DoUpdate_WhileLowerCaseMutexHeld_AnswersProgress()
		{
			bool created;
			// The mutex is created owned under the lower-cased name. DoUpdate answering PROGRESS
			// therefore shows that it looks for the same name in lower case and finds it held.
			using (Mutex held = new Mutex(true, "c:|work|au|eng1", out created))
			{
				Assert.True(created);
				AuCore aucore = new AuCore();
				Hashtable parm = Parm(@"C:\Work\AU");
				aucore.DoUpdate(ref parm);
				Assert.Equal(AUCOREFINALSTATE.AUCOREFINALSTATE_PROGRESS, parm[PROPERTYID.AUCOREFINALSTATE]);
				Assert.Empty(aucore.GetStatus());
				held.ReleaseMutex();
			}
		}
	}
}
