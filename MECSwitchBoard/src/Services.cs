using System;
using System.Xml.Serialization;

namespace MECSwitchBoard
{
    [Serializable]
    public class Services
    {
        private String[] mecSeverices;               // Services
        private String[] mecManagedSeverices;        // Managed Services
        private String[] exchServices;               // Dependant Exchange Services

        public String[] MECServices
        {
            get
            {
                return mecSeverices;
            }

            set
            {
                mecSeverices = value;
            }
        }

        public String[] MECManagedServices
        {
            get
            {
                return mecManagedSeverices;
            }

            set
            {
                mecManagedSeverices = value;
            }
        }

        public String[] ExchServices
        {
            get
            {
                return exchServices;
            }

            set
            {
                exchServices = value;
            }
        }
    }
}
