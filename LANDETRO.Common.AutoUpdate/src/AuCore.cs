/*
 * Runs an update pipeline for one engine at a time, driven by a property Hashtable that callers
 * pass in and that carries every result back out. Init reads an XML file next to the running
 * executable, loads four plug-ins from it, and must succeed before DoUpdate; otherwise the first
 * plug-in call throws and the run ends as AUCOREFINALSTATE_EXCEPTION. DoUpdate checks the required
 * keys and takes a named mutex per working directory and engine. It then sends the same table
 * through the license, download, update and notify plug-ins, which read and write result keys in
 * it. Per-engine progress is kept in a table guarded by lock(this); UpdateState writes it and
 * GetStatus copies it. On a new download the engine's revision file is moved to ".tmp", and after
 * an update reports success it is moved back and copied to ".checked".
 */
using System;
using System.Runtime.Remoting;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;

namespace LANDETRO.Common.AutoUpdate
{

	/// <summary>
	/// Deriving from MarshalByRefObject means remote callers get a proxy, so all of them share this
	/// one instance's plug-ins and engine-state table.
	/// </summary>
	public class AuCore : MarshalByRefObject, LANDETRO.Common.AutoUpdate.Base.IAUCore, LANDETRO.Common.AutoUpdate.Base.IAUCoreContext
	{
		// ==========================================================================
		// Environment And Types
		// ==========================================================================
		private const string	CATEGORY		= "autoupdate";
    
		/// <summary>
		/// Filled by Init and called by doupdate in the order license, download, update, notify.
		/// They stay null until Init loads them, and Uninit sets each back to null through
		/// ClosePlugin.
		/// </summary>
		private IAUPlugin	m_AuLicense				= null;
		private IAUPlugin	m_AuDownload			= null;
		private IAUPlugin	m_AuUpdate				= null;
		private IAUPlugin	m_AuNotify				= null;
		/// <summary>
		/// Maps an engine ID string to a boxed ENGINESTATE. Only UpdateState writes it and only
		/// GetStatus reads it, both under lock(this); a later write for the same ID replaces the
		/// earlier one.
		/// </summary>
		private Hashtable	m_enginestate			= new Hashtable();

		/// <summary>
		/// Reads one key from an INI-style file and returns the number of characters copied into
		/// the buffer. IsVendorUpdate uses it; when the file or key is missing, the default string
		/// is copied and the result is 0.
		/// </summary>
		[DllImport("kernel32.dll")]        
		private static extern uint GetPrivateProfileString( 
			string lpAppName, 
			string lpKeyName,
			string lpDefault,
			StringBuilder lpReturnedString,
			uint nSize,
			string lpFileName
			);
		// ==========================================================================
		// Construction and Destruction
		// ==========================================================================
		public AuCore()
		{
			Trace.WriteLine("AuCore::AuCore()", CATEGORY);
		}

		/// <summary>
		/// With a null lease the remoted instance is not dropped by lease expiry, so m_enginestate
		/// keeps its entries between remote calls.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// make sure the lease time is infinite
			return null;
		}
		// ==========================================================================
		// IAUCore implementation
		// ==========================================================================
		public void UpdateState(string strEngineID, LANDETRO.Common.AutoUpdate.Base.UPDATESTATE state, object extra_parm)
		{
			Trace.WriteLine("AuCore::UpdateState(" + strEngineID + ")", CATEGORY);
			// Only the last call per engine ID is kept. For example, doupdate writes QUEUED and
			// later SUCCESS, so GetStatus then reports SUCCESS.
			lock(this)
			{
				// s is a value type filled field by field and boxed when stored, so changing s
				// after the store would not reach the table.
				ENGINESTATE s;
				s.updatestate = state;
				s.extra_parm = extra_parm;
				m_enginestate[strEngineID] = s;
			}
		}

		/// <summary>
		/// Results come back only through keys in parm, never through a return value. ref lets a
		/// caller across a remoting boundary get back the table with those keys set. Apart from a
		/// null parm, every exception is traced and swallowed.
		/// </summary>
		public void DoUpdate(ref Hashtable parm)
		{   
			Trace.WriteLine("AuCore::DoUpdate()", CATEGORY);

			// This is the only case in which the caller gets an exception instead of result keys.
			if (parm == null)
			{
				throw new System.NullReferenceException("parm is null");
			}

			// Every result key is seeded before validation, so each early return leaves a defined
			// value and stale results from a reused table are overwritten. The boxed types matter,
			// because the traces below unbox with exact casts. AUDOWNLOADSIZE is therefore stored
			// as (long)0; a boxed int read back with (long) would throw InvalidCastException.
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE.DOWNLOADFINALSTATE_UNKNOWN;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DIFFFINALSTATE]		= LANDETRO.Common.AutoUpdate.Base.DIFFFINALSTATE.DIFFFINALSTATE_UNKNOWN;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE.UPDATEFINALSTATE_UNKNOWN;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.LICENSEFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.LICENSEFINALSTATE.LICENSEFINALSTATE_UNKNOWN;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.AUCOREFINALSTATE.AUCOREFINALSTATE_UNKNOWN;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUUPDATEDDIFF]		= false;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDIFFFROMVERSION]	= 0;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDIFFTOVERSION]		= 0;
			parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDOWNLOADSIZE]		= (long)0;
        
			// On missing keys no mutex is taken and no plug-in runs; the caller sees FAILURE with
			// an empty error text.
			if (!validate_parm(parm))
			{
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.AUCOREFINALSTATE.AUCOREFINALSTATE_FAILURE;
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATEERROR]	= "";
				return;
			}
        
			// Lowercasing makes paths that differ only in case share one mutex. For example, base
			// "C:\Work" and engine "Eng1" become "c:|work|eng1".
			string mtxname = get_mtx_name(parm);
			mtxname = mtxname.ToLower();
			Trace.WriteLine("mtx: " + mtxname, CATEGORY);
			bool fMutex = false;
			Mutex mtx = null;
			try
			{
            
				// The mutex is requested as initially owned. fMutex is true only when this call
				// created it and therefore holds it; if the name already exists, the run stops
				// with PROGRESS and no plug-in is invoked.
				mtx = new Mutex(true, mtxname, out fMutex);
				if (!fMutex)
				{ 
					Trace.WriteLine("Updating already in progress", CATEGORY);
					parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATE]	= LANDETRO.Common.AutoUpdate.Base.AUCOREFINALSTATE.AUCOREFINALSTATE_PROGRESS;
					parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATEERROR]	= "";
					return;
				}
				
				// doupdate catches its own exceptions and records them in parm, so the cleanup
				// below runs even when a plug-in fails.
				doupdate(parm);

				// This block only writes traces. The diff versions are logged only when both
				// download and update succeeded and AUUPDATEDDIFF is true, and the casts assume
				// the plug-ins stored bool and int values.
				if ( ((LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE] == 
					LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE.DOWNLOADFINALSTATE_SUCCESS) &&
					((LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE] == 
					LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE.UPDATEFINALSTATE_SUCCESS) )
				{
					Trace.WriteLine("auupdateddiff: " + ((bool)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUUPDATEDDIFF]).ToString(), CATEGORY);
					if ( (bool)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUUPDATEDDIFF] == true)
					{
						Trace.WriteLine("audifffromversion: " + (int)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDIFFFROMVERSION], CATEGORY);
						Trace.WriteLine("audifftoversion: " + (int)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDIFFTOVERSION], CATEGORY);
					}
				}

				Trace.WriteLine("downloadsize: " + (long)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUDOWNLOADSIZE], CATEGORY);

				// Empties <base>\<engineid>\temp but keeps the folder itself. The first failing
				// delete is traced, and the remaining entries are left in place.
				string working_dir_base = "";
				try
				{
					working_dir_base = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE];
					working_dir_base += @"\";
					working_dir_base += (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID];
					working_dir_base += @"\temp";
					if (Directory.Exists(working_dir_base))
					{
						foreach (string filename in Directory.GetFiles(working_dir_base))
						{
							File.Delete(filename);
						}
						foreach (string dirname in Directory.GetDirectories(working_dir_base))
						{
							Directory.Delete(dirname, true);
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("error: failed to delete temp folder content [" + working_dir_base + "] [" + e.Message + "]", CATEGORY);
				}

				// IsVendorUpdate reads the revision file, which doupdate may have moved aside. If
				// download succeeded but update did not report SUCCESS, only the ".tmp" file
				// exists. The read then returns 0, IsVendorUpdate returns false, and this
				// directory is deleted.
				if (!IsVendorUpdate(parm))
				{
					// Delete the last downloaded binaries if applying a Standard Update Signature
					// Binaries are only required for Vendor Compatible Signature Updates

					string working_dir_final_update = "";
					try
					{
						// This key is not checked by validate_parm. When it is absent, the cast
						// yields null, Directory.Exists(null) returns false, and nothing is
						// deleted.
						working_dir_final_update = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALUPDATEDIRECTORY];
						Trace.WriteLine("deleting [" + working_dir_final_update + "]", CATEGORY);
						if (Directory.Exists(working_dir_final_update))
						{
							Directory.Delete(working_dir_final_update, true);
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine("error: failed to delete directory [" + working_dir_final_update + "] [" + e.Message + "]", CATEGORY);
					}
				}
			}
			catch (Exception e)
			{
				// Failures here, such as mutex creation or an invalid cast in the traces, are only
				// traced; parm keeps whatever result keys were already set.
				Trace.WriteLine("error: DoUpdate exception: " + e.Message, CATEGORY);
			}
			finally
			{
				// Only an owned mutex may be released, and releasing comes before Close so the
				// name is freed for the next run.
				if (fMutex)
				{
					mtx.ReleaseMutex();
				}
				if (mtx != null)
				{
					mtx.Close();
				}
			}
		}

		/// <summary>
		/// Builds &lt;base&gt;\&lt;engineid&gt;\&lt;basename&gt;_current_revision.txt and reads key
		/// "patchmethod" from section "versiononfo"; the file must use that exact section spelling.
		/// Only the exact, case-sensitive value "vendor" returns true. A missing file, a missing
		/// key or any exception returns false.
		/// </summary>
		internal bool IsVendorUpdate(Hashtable parm)
		{
			try {
				StringBuilder working_version_filename = new StringBuilder((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE], 512);
				working_version_filename.Append(@"\");
				working_version_filename.Append((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID]);
				working_version_filename.Append(@"\");
				working_version_filename.Append((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.BASENAME]);
				working_version_filename.Append(@"_current_revision.txt");
				// Capacity 500 is passed as the buffer size, so a longer value is cut off by the
				// API and cannot equal "vendor".
				StringBuilder retVal = new StringBuilder(500);
				uint Result = GetPrivateProfileString("versiononfo", "patchmethod", "", retVal, (uint)retVal.Capacity, working_version_filename.ToString());
				if (Result > 0)
				{
					return retVal.ToString() == "vendor";
				}
				else
				{
					Trace.WriteLine("error: patchmethod [" + working_version_filename.ToString() + "]", CATEGORY);
				}
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsVendorUpdate: " + e.ToString(), CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Marks the engine QUEUED, then runs the plug-ins in a fixed order. Download runs only
		/// after the license plug-in reports SUCCESS, and update runs only after download reports
		/// SUCCESS. Notify runs on every path that ends without an exception.
		/// </summary>
		internal void doupdate(Hashtable parm)
		{
			UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_QUEUED, null);
			try 
			{
				Trace.WriteLine("Invoking AuLicense", CATEGORY);
				m_AuLicense.DoWork(parm, this);
				// DoUpdate pre-seeds this key, so the check fails only if a plug-in removed it.
				// The thrown exception ends the run as EXCEPTION.
				if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.LICENSEFINALSTATE))
				{
					throw new Exception("error: license state unknown");
				}

				if ((LANDETRO.Common.AutoUpdate.Base.LICENSEFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.LICENSEFINALSTATE] == 
					LANDETRO.Common.AutoUpdate.Base.LICENSEFINALSTATE.LICENSEFINALSTATE_SUCCESS)
				{
					Trace.WriteLine("Invoking AuDownload", CATEGORY);
					m_AuDownload.DoWork(parm, this);

					Trace.WriteLine("AUCORE: DOWNLOADFINALSTATE: " + parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE].ToString(), CATEGORY);
					Trace.WriteLine("AUCORE: UPDATEFINALSTATE: " + parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE].ToString(), CATEGORY);
					if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE))
					{
						throw new Exception("error: download state unknown");
					}
					// The revision file is moved to ".tmp" before the update plug-in runs. If that
					// move throws, for example because the file is missing, the update plug-in is
					// never called.
					if ((LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE] == LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE.DOWNLOADFINALSTATE_SUCCESS)	
					{
						// successful download, a new version available
						// rename version file to indictate pending update required
						renameversionfile(parm);

						Trace.WriteLine("Invoking AuUpdate", CATEGORY);
						m_AuUpdate.DoWork(parm, this);
						// UNKNOWN counts as success for the engine state, but only a strict
						// SUCCESS restores the revision file below. With UNKNOWN, GetStatus shows
						// SUCCESS while the file stays as ".tmp".
						if (((LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE] == 
							LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE.UPDATEFINALSTATE_SUCCESS) ||
							((LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE] == 
							LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE.UPDATEFINALSTATE_UNKNOWN))
						{
							UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_SUCCESS, null);
						}
						else
						{
							UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_FAILURE, null);
						}

						// note: as AuCore is running out of process from the engine DLL,
						//       updated version file will always be updated so that the
						//       DLL get latest version on next loading
						if ((LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.UPDATEFINALSTATE] == 
							LANDETRO.Common.AutoUpdate.Base.UPDATEFINALSTATE.UPDATEFINALSTATE_SUCCESS)
						{
							updateversionfile(parm);
						}

					}
					else if ((LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DOWNLOADFINALSTATE] == LANDETRO.Common.AutoUpdate.Base.DOWNLOADFINALSTATE.DOWNLOADFINALSTATE_UPTODATE)
					{	
						// An engine that is already current counts as a success, and no version
						// files are touched.
						UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_SUCCESS, null);
					}
					else
					{	
						// Any other download outcome marks the engine as failed, but notify still
						// runs.
						UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_FAILURE, null);
					}
				}
				else
				{
					// Without a successful license check, download and update are skipped; notify
					// still runs with this failure state.
					UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_FAILURE, null);
				}

				Trace.WriteLine("Invoking AuNotify", CATEGORY);
				// Notify sees the final download, update and license keys, but it is skipped when
				// an earlier step threw.
				m_AuNotify.DoWork(parm, this);

				// SUCCESS here only means the pipeline finished without an exception; whether an
				// update was applied is in the other result keys.
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATE]	= 
					LANDETRO.Common.AutoUpdate.Base.AUCOREFINALSTATE.AUCOREFINALSTATE_SUCCESS;
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATEERROR]	= "";
		
			}
			catch (Exception e)
			{
				// The exception message goes to AUCOREFINALSTATEERROR, and notify is not called on
				// this path.
				Trace.WriteLine("error: invoking plug-ins exception " + e.ToString(), CATEGORY);
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATE]	= 
					LANDETRO.Common.AutoUpdate.Base.AUCOREFINALSTATE.AUCOREFINALSTATE_EXCEPTION;
				parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.AUCOREFINALSTATEERROR]	= e.Message;
				UpdateState((string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID], LANDETRO.Common.AutoUpdate.Base.UPDATESTATE.UPDATESTATE_FAILURE, null);
			}
		}

		/// <summary>
		/// Checks that each key is present, not its type or value, so a key whose value is null
		/// still passes. Checking stops at the first missing key, which is traced.
		/// </summary>
		private bool validate_parm(Hashtable parm)
		{
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID))
			{
				Trace.WriteLine("Property PROPERTYID.ENGINEID not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE))
			{
				Trace.WriteLine("Property PROPERTYID.WORKINGDIRECTORYBASE not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.BASENAME))
			{
				Trace.WriteLine("Property PROPERTYID.BASENAME not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.CHECKUPDATES))
			{
				Trace.WriteLine("Property PROPERTYID.CHECKUPDATES not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.REMOTEPATH))
			{
				Trace.WriteLine("Property PROPERTYID.REMOTEPATH not found", CATEGORY);				
				return false;
			}	
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.USER))
			{
				Trace.WriteLine("Property PROPERTYID.USER not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PASSWORD))
			{
				Trace.WriteLine("Property PROPERTYID.PASSWORD not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYENABLED))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYENABLED not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYESERVER))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYESERVER not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYPORT))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYPORT not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYAUTHENABLED))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYAUTHENABLED not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYUSER))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYUSER not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.PROXYPW))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYPW not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.DIFFERENTIALUPDATE))
			{
				Trace.WriteLine("Property PROPERTYID.DIFFERENTIALUPDATE not found", CATEGORY);				
				return false;
			}
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.LICENSEKEY))
			{
				Trace.WriteLine("Property PROPERTYID.LICENSEKEY not found", CATEGORY);				
				return false;
			}			
			if (!parm.Contains(LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ADMINISTRATOREMAIL))
			{
				Trace.WriteLine("Property PROPERTYID.ADMINISTRATOREMAIL not found", CATEGORY);				
				return false;
			}			
			return true;
		}

		public Hashtable GetStatus()
		{
			// Returns a copy made under the lock. The boxes are shared, but UpdateState replaces
			// boxes rather than editing them, so later updates do not change a returned snapshot.
			Hashtable retHashtable = new Hashtable();
			lock(this)
			{
				foreach (string engineid in m_enginestate.Keys)
                {
                     retHashtable[engineid] = m_enginestate[engineid];
                }
			}
			return retHashtable;
		}

		// ==========================================================================
		// IAUCoreContext implementation
		// ==========================================================================
		public bool Init()
		{
			Trace.WriteLine("AuCore::Init()", CATEGORY);	
			// Every PLUGINS field starts null. A plug-in element missing from the config leaves
			// its class name null, which makes its CreateInstance call throw and Init return
			// false.
			PLUGINS plugins = new PLUGINS();
			if (!read_plugins_config(ref plugins))
			{
				return false;
			}

			try
			{
				Trace.WriteLine("Loading DownloadPlugin", CATEGORY);
				// Plug-ins load in the order download, update, notify, license, which differs from
				// the order they are called. A false return can leave earlier plug-ins loaded and
				// initialized; Uninit closes whichever fields are non-null.
				ObjectHandle dphandle = Activator.CreateInstance(plugins.downassembly, plugins.downobjectclass);
				// The cast throws InvalidCastException if the loaded type does not implement
				// IAUPlugin; the catch below turns that into false.
				m_AuDownload	= (IAUPlugin)dphandle.Unwrap();
				if (m_AuDownload.Init())
				{
					Trace.WriteLine("DownloadPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize DownloadPlugin", CATEGORY);
					return false;
				}

				Trace.WriteLine("Loading UpdatePlugin", CATEGORY);
				ObjectHandle uphandle = Activator.CreateInstance(plugins.updateassembly, plugins.updateobjectclass);
				m_AuUpdate		= (IAUPlugin)uphandle.Unwrap();
				if (m_AuUpdate.Init())
				{
					Trace.WriteLine("UpdatePlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize UpdatePlugin", CATEGORY);
					return false;
				}
            
				Trace.WriteLine("Loading NotifyPlugin", CATEGORY);
				ObjectHandle nphandle = Activator.CreateInstance(plugins.notifyassembly, plugins.notifyobjectclass);
				m_AuNotify		= (IAUPlugin)nphandle.Unwrap();
				if (m_AuNotify.Init())
				{
					Trace.WriteLine("NotifyPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize NotifyPlugin", CATEGORY);
					return false;
				}

				Trace.WriteLine("Loading LicPlugin", CATEGORY);
				ObjectHandle lphandle = Activator.CreateInstance(plugins.licassembly, plugins.licobjectclass);
				m_AuLicense = (IAUPlugin)lphandle.Unwrap();		
				if (m_AuLicense.Init())
				{
					Trace.WriteLine("LicPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize LicPlugin", CATEGORY);
					return false;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: loading plug-ins exception " + e.ToString(), CATEGORY);
				return false;
			}
			return true;
		}

		private bool read_plugins_config(ref PLUGINS plugins)
		{	
			Trace.WriteLine("AuCore::read_plugins_config()", CATEGORY);	
			try
			{
				// The path is the host executable's full path plus a suffix. For example,
				// C:\app\host.exe gives C:\app\host.exe.plugins.xml.
				string filename = Process.GetCurrentProcess().MainModule.FileName + ".plugins.xml";
				XmlDocument fdoc = new XmlDocument();
				fdoc.XmlResolver = null;
				using (StreamReader f = new StreamReader(filename))
				{
					fdoc.Load(f);
				}
      
				// With no resolver and DTDs ignored, no external entities or documents are fetched
				// while the file is parsed.
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.XmlResolver = null;
				settings.DtdProcessing = DtdProcessing.Ignore;
				XPathDocument doc;
				using (XmlReader reader = XmlReader.Create(filename, settings))
				{
					doc = new XPathDocument(reader);
				}
				XPathNavigator nav = doc.CreateNavigator();
				// Selects every child element of the root Plugins, for example <Plugins><LicPlugin
				// assembly="..." objectclass="..."/></Plugins>. Unknown element names are skipped,
				// a repeated element overwrites the earlier one, and an absent attribute yields an
				// empty string.
				XPathExpression expr = nav.Compile("/Plugins/*");
				XPathNodeIterator iterator = nav.Select(expr);
				while (iterator.MoveNext()) 
				{
					if (iterator.Current.LocalName.Equals("LicPlugin"))
					{
						plugins.licassembly = iterator.Current.GetAttribute("assembly", "");
						plugins.licobjectclass = iterator.Current.GetAttribute("objectclass", "");
					}
					else if (iterator.Current.LocalName.Equals("DownloadPlugin"))
					{
						plugins.downassembly = iterator.Current.GetAttribute("assembly", "");
						plugins.downobjectclass = iterator.Current.GetAttribute("objectclass", "");
					}
					else if (iterator.Current.LocalName.Equals("UpdatePlugin"))
					{
						plugins.updateassembly = iterator.Current.GetAttribute("assembly", "");
						plugins.updateobjectclass = iterator.Current.GetAttribute("objectclass", "");							
					}
					else if (iterator.Current.LocalName.Equals("NotifyPlugin"))
					{
						plugins.notifyassembly	= iterator.Current.GetAttribute("assembly", "");	
						plugins.notifyobjectclass = iterator.Current.GetAttribute("objectclass", "");
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: Reading plugin config: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// ref lets the field itself be cleared. If Uninit throws, the exception is traced and the
		/// field keeps its reference; a later call on a cleared field does nothing.
		/// </summary>
		private void ClosePlugin(ref IAUPlugin plugin)
		{
			try
			{
				if (plugin != null)
				{
					plugin.Uninit();
					plugin = null;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: ClosePlugin exception " + e.ToString(), CATEGORY);
			}
		}

		/// <summary>
		/// Each ClosePlugin call catches its own exceptions, so one plug-in failing to uninit does
		/// not stop the others from being closed.
		/// </summary>
		public void Uninit()
		{
			Trace.WriteLine("AuCore::Uninit()", CATEGORY);	
			Trace.WriteLine("Un-initializing AuLicense plugin", CATEGORY);
			ClosePlugin(ref m_AuLicense);

			Trace.WriteLine("Un-initializing AuDownload plugin", CATEGORY);
			ClosePlugin(ref m_AuDownload);      
            
			Trace.WriteLine("Un-initializing AuUpdate plugin", CATEGORY);
			ClosePlugin(ref m_AuUpdate);

			Trace.WriteLine("Un-initializing AuNotify plugin", CATEGORY);
			ClosePlugin(ref m_AuNotify);	
		}

		// enables engine to know latest version so it can be loaded again
		internal void updateversionfile(Hashtable parm)
		{
			// Steps for base C:\w, engine e1, basename db: delete C:\w\e1\db_current_revision.txt,
			// move its ".tmp" onto it, then replace ".checked" with a fresh copy. Each delete is
			// needed because File.Move and File.Copy here fail when the target exists. A missing
			// ".tmp" makes Move throw, which doupdate records as EXCEPTION.
			Trace.WriteLine("updateversionfile()", CATEGORY);
			string engineid = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID];
			string workingdirectorybase = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE];
			string basename = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.BASENAME];
			string working_version_path = workingdirectorybase + @"\" + engineid;
			string working_version_filename = basename + @"_current_revision.txt";
			string working_full_version_filename = working_version_path + @"\" + working_version_filename;
			string working_tmp_version_full_filename = working_full_version_filename + ".tmp";
			string working_checked_version_full_filename = working_full_version_filename + ".checked";

			Trace.WriteLine(string.Format("delete: {0}", working_full_version_filename), CATEGORY);
			File.Delete(working_full_version_filename);
			
			Trace.WriteLine(string.Format("move: {0},{1}", working_tmp_version_full_filename, working_full_version_filename), CATEGORY);
			File.Move(working_tmp_version_full_filename, working_full_version_filename);

			Trace.WriteLine(string.Format("delete: {0}", working_checked_version_full_filename), CATEGORY);
			File.Delete(working_checked_version_full_filename);

			Trace.WriteLine(string.Format("copy: {0},{1}", working_full_version_filename, working_checked_version_full_filename), CATEGORY);
			File.Copy(working_full_version_filename, working_checked_version_full_filename);
		}

		// indicate that an update is required to the engine
		internal void renameversionfile(Hashtable parm)
		{
			Trace.WriteLine("renameversionfile()", CATEGORY);
			string engineid = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID];
			string workingdirectorybase = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE];
			string basename = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.BASENAME];
			string working_version_path = workingdirectorybase + @"\" + engineid;
			string working_version_filename = basename + @"_current_revision.txt";
			string working_full_version_filename = working_version_path + @"\" + working_version_filename;
			string working_tmp_version_full_filename = working_full_version_filename + ".tmp";
			string working_checked_version_full_filename = working_full_version_filename + ".checked";
			
			Trace.WriteLine(string.Format("delete: {0}", working_checked_version_full_filename), CATEGORY);
			// Stale ".checked" and ".tmp" files are removed first, because File.Move fails when
			// the target exists; File.Delete does nothing when the file is missing. From this
			// point until updateversionfile runs, the revision data is only in ".tmp".
			File.Delete(working_checked_version_full_filename);

			Trace.WriteLine(string.Format("delete: {0}", working_tmp_version_full_filename), CATEGORY);
			File.Delete(working_tmp_version_full_filename);

			Trace.WriteLine(string.Format("move: {0},{1}", working_full_version_filename, working_tmp_version_full_filename), CATEGORY);
			File.Move(working_full_version_filename, working_tmp_version_full_filename);
		}

		// internal-------------------------------------------------------------------------
		internal string get_mtx_name(Hashtable parm)
		{
			// Backslashes are replaced because kernel object names use them as namespace
			// separators. For example, base "C:\data" and engine "eng" give "C:|data|eng", which
			// DoUpdate then lowercases.
			string mtx = (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.WORKINGDIRECTORYBASE] + "|" + (string)parm[LANDETRO.Common.AutoUpdate.Base.PROPERTYID.ENGINEID];
			return mtx.Replace('\\', '|');
		}

	} // class AuCore


	public partial struct PLUGINS
	{
		/// <summary>
		/// Filled by read_plugins_config as pairs of assembly name and type name for
		/// Activator.CreateInstance, one pair per plug-in; fields whose element is absent stay
		/// null.
		/// </summary>
		public string licassembly;
		public string licobjectclass;
		public string downassembly;
		public string downobjectclass;
		public string updateassembly;
		public string updateobjectclass;
		public string notifyassembly;
		public string notifyobjectclass;
	}	// struct PLUGINS

} // namespace LANDETRO.Common.AutoUpdate
