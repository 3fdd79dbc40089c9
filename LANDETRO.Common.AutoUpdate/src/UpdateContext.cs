/*
 * Holds the state of an update run as plain data. CONTEXT gathers the caller's settings, the local
 * and remote paths derived from them, download progress and unzip results. VERSIONINFO describes
 * one revision and PLUGINS names the diff plug-in. RequestState carries one web request's buffers
 * and shares the context's allDone event, so the waiting thread and the request's callbacks signal
 * through one object. IVendorUpdater takes CONTEXT by ref because it is a struct, so a vendor
 * step's changes reach the caller's copy.
 */
namespace LANDETRO.Common.AutoUpdate {
    using System;
    using System.Text;
    internal class RequestState {
        
        // --- ------------------------------------------------------------------------
        // Constants / Enumerations
        // ------------------
        private const int BufferSize = 1024;

        // ------------------------------------------------------------------------
        // Properties / Variables
        // ------------------
        public StringBuilder RequestData;
        /// <summary>
        /// Sized from BufferSize (1024 bytes) in the constructor. StreamDecode is a stateful UTF-8
        /// decoder, so a character split across two reads of this buffer still decodes.
        /// </summary>
        public byte[] BufferRead;
        public System.Net.WebRequest Request;
        public System.IO.Stream ResponseStream;
        // Create Decoder for appropriate enconding type.
        public System.Text.Decoder StreamDecode = System.Text.Encoding.UTF8.GetDecoder();
        // used only in case of POSTs
        public String PostData;
        /// <summary>
        /// The same event object as the context's allDone, copied by reference when this object is
        /// built; replacing the context's event later does not change this one.
        /// </summary>
        public System.Threading.ManualResetEvent allDone;


        // ------------------------------------------------------------------------
        // Construction / Destruction
        // ------------------
        public RequestState(ref CONTEXT context) {
            BufferRead = new byte[BufferSize];
            RequestData = new StringBuilder(String.Empty);
            Request = null;
            ResponseStream = null;
            PostData = "";
            // Only allDone is read from the context; taking it by ref avoids copying the whole
            // struct.
            allDone = context.allDone;
        }
    }

    
    /// <summary>
    /// CONTEXT is a value type, so assigning it copies every field. The reference-type fields
    /// (serverlist, random, the events, parm, aucore) still point to the same objects in every
    /// copy.
    /// </summary>
    [System.Serializable()]
    public struct CONTEXT {
        
        // MAIN /EXTERNAL PARAMETERS
        public string engineid;
        public string workingdirectorybase;
        public string basename;
        public bool checkupdates;
        // SERVER INFO
        // either get it from command line (WIZARD RUNS) or from server itself
        public string remotepath;
        public string user;
        public string password;
        public bool proxyenabled;
        public string proxyeserver;
        public int proxyport;
        public bool proxyauthenabled;
        public string proxyuser;
        public string proxypw;
        public bool differentialupdate;
        
        // CUSTOMER/system info
        public string licensekey;
        public string administratoremail;
        public string prodcode;
        public string prodver;
        public string build;
        // should manage it server side
        public string installID;
        // should manage it server side
        public string winosver;
        public string exchsvrver;
        public string exchsvrroles;
        public string countedusers;
        
        // change handling
        public System.Collections.ArrayList serverlist;
        /// <summary>
        /// One Random instance that is shared by all copies of the context.
        /// </summary>
        public System.Random random;
        public string current_server;
        
        
        // INTERNAL PARAMETERS
        public string engine_directory;
        public string engine_temp_directory;
        public string engine_meta_directory;
        public string engine_upd_directory;
        
        // MACHINE
        public string local_version_file;// version.xml storing local version
        public string local_version_file_tmp; //a tmp version of version.xml
        public string local_version_file_checked;// to indicate successful check based on new non-temp version 
        
        /// <summary>
        /// VERSIONINFO is also a struct, so local_version and remote_version are independent
        /// values; changing one never changes the other.
        /// </summary>
        public VERSIONINFO local_version;
        public VERSIONINFO remote_version;

        public string local_full_file_tmp_c1; // C1 part downlaoded for efficient remote refresh
        public string local_full_file_tmp_c2;
        public string local_full_file_tmp_c3;

        public string version_file_name;
        public string full_file_name_c1;
        public string full_file_name_c2;
        public string full_file_name_c3;
        public string full_file_name_inner;
        public string patch_file_name;
        public string local_full_patch_path; // full path to patch

        // NETWORK
        public string remote_baseurl;
        public string remote_version_file;// remote version file path

        // full update path
        public string remote_full_file_c1;
        public string remote_full_file_c2;
        public string remote_full_file_c3;

        public string postdata; // post data

        public string remoteurl;
        public string localdownloadpath;
        public System.Threading.ManualResetEvent allDone;
        public System.Threading.ManualResetEvent stopevent;
        public System.Collections.ArrayList accepted_content_type;
        /// <summary>
        /// The counters are long, so byte counts above the int range still fit.
        /// </summary>
        public long content_length;
        public long bytes_received_total;
        public long bytes_received_in_last_request;
        /// <summary>
        /// Marks whether the download resumes a partial file instead of starting over.
        /// </summary>
        public bool internal_use_http_resume;
        public System.DateTime last_modified_first_part;
        public System.DateTime last_modified_last_part;
        public System.Net.HttpStatusCode http_status_code;
        public bool download_first_part;
        public string content_range;
        public string content_uri;

        // UNZIP with wrapper
        public string unzip_source_file;
        public string unzip_target_dir;
        public bool unzip_unzpiped_noerror;
        public string unzipped_dir;
        public string unzipped_inner_dir;

        /// <summary>
        /// The caller's parameter table itself, not a copy, so entries written here are seen by the
        /// caller.
        /// </summary>
        public System.Collections.Hashtable parm;
        public LANDETRO.Common.AutoUpdate.Base.IAUCoreContext aucore;
    }
    
    [System.Serializable()]
    public partial struct PLUGINS {
        
        public string diffassembly;
        
        public string diffobjectclass;
    }
    
    [System.Serializable()]
    public struct VERSIONINFO {
        public string patchmethod;
        public int c1version;
        public int c2version;
        public int c3version;
        public int c4version;
        
        public int oldestc4version;
        public int vendorversionnumberoffset;

        public string md5;
        public bool nopatch;
        public string diffmethod;
    }
}
namespace LANDETRO.Common.AutoUpdate {
    
    
    //***********************************************************************
    /// interfcae to be implemented by any vendor specific updater 
    //***********************************************************************
    public interface IVendorUpdater {


        //*******************************************************************
        /// initalize the vendor plugin
        //*******************************************************************
        bool Init();
        //*******************************************************************
        /// uninit the vendor plugin
        //*******************************************************************
        void Uninit();

        //*******************************************************************
        /// do the vendor specific update work
        //*******************************************************************

        void DoWork(ref CONTEXT ctx);

    }
}
