using System;
using System.Collections.Generic;

namespace MECSwitchBoard
{
    /// <summary>
    /// One command line of MECProcesses.xml.
    /// </summary>
    public class MECProcess
    {
        public string Command { get; set; }

        public string Argument { get; set; }
    }

    /// <summary>
    /// MECProcesses.xml: the command lines that enable or disable mail processing on servers
    /// without Exchange 2007 or later, one list per product, platform and host kind. Commands and
    /// arguments may hold the tokens %INSTALLDIR%, %MEDIR%, %MSECDIR% (the folders given to Init)
    /// and %PRODUCTDIR%, the folder of the product the list is resolved for.
    /// </summary>
    public class MECProcesses
    {
        public enum GFIPRODUCT
        {
            ME,
            MSEC
        }

        private string productFolder = string.Empty;
        private string productFolderAS = string.Empty;
        private string productFolderESEC = string.Empty;

        public List<MECProcess> EnableMENonE2K7x86 { get; set; }
        public List<MECProcess> DisableMENonE2K7x86 { get; set; }
        public List<MECProcess> EnableMENonE2K7x64 { get; set; }
        public List<MECProcess> DisableMENonE2K7x64 { get; set; }
        public List<MECProcess> EnableMSECIISx86 { get; set; }
        public List<MECProcess> DisableMSECIISx86 { get; set; }
        public List<MECProcess> EnableMSECNonE2K7x86 { get; set; }
        public List<MECProcess> DisableMSECNonE2K7x86 { get; set; }
        public List<MECProcess> EnableMSECIISx64 { get; set; }
        public List<MECProcess> DisableMSECIISx64 { get; set; }
        public List<MECProcess> EnableMSECIISx64_2008 { get; set; }
        public List<MECProcess> DisableMSECIISx64_2008 { get; set; }
        public List<MECProcess> EnableMSECNonE2K7x64 { get; set; }
        public List<MECProcess> DisableMSECNonE2K7x64 { get; set; }

        /// <summary>
        /// Sets the install folders that replace the runtime tokens in Resolve.
        /// </summary>
        public void Init(string productFolder, string productFolderAS, string productFolderESEC)
        {
            this.productFolder = productFolder ?? string.Empty;
            this.productFolderAS = productFolderAS ?? string.Empty;
            this.productFolderESEC = productFolderESEC ?? string.Empty;
        }

        /// <summary>
        /// Copies of the list's commands with every token replaced; an absent list gives none.
        /// </summary>
        public List<MECProcess> Resolve(List<MECProcess> processes, GFIPRODUCT product)
        {
            List<MECProcess> resolved = new List<MECProcess>();
            if (processes == null)
            {
                return resolved;
            }
            string productDir = product == GFIPRODUCT.ME ? productFolderAS : productFolderESEC;
            foreach (MECProcess p in processes)
            {
                MECProcess r = new MECProcess();
                r.Command = ReplaceTokens(p.Command, productDir);
                r.Argument = ReplaceTokens(p.Argument, productDir);
                resolved.Add(r);
            }
            return resolved;
        }

        private string ReplaceTokens(string text, string productDir)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.Replace("%INSTALLDIR%", productFolder).Replace("%MEDIR%", productFolderAS)
                .Replace("%MSECDIR%", productFolderESEC).Replace("%PRODUCTDIR%", productDir);
        }
    }
}
