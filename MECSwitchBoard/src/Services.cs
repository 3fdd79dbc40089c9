/*
 * Shape of Services.xml as read by ServicesHelper: three arrays of service names, for the MEC
 * services, the managed subset and the Exchange services they depend on. With no XmlElement
 * attributes, the serializer uses the property names as element names. A list absent from the file
 * stays null.
 */
using System;
using System.Xml.Serialization;

namespace MECSwitchBoard
{
    [Serializable]
    public class Services
    {
        private String[] mecServices;                // Services
        private String[] mecManagedServices;         // Managed Services
        private String[] exchServices;               // Dependant Exchange Services

        public String[] MECServices
        {
            get
            {
                return mecServices;
            }

            set
            {
                mecServices = value;
            }
        }

        public String[] MECManagedServices
        {
            get
            {
                return mecManagedServices;
            }

            set
            {
                mecManagedServices = value;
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
