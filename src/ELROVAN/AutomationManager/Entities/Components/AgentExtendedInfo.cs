using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using System;
using System.Xml;
using System.Xml.XPath;

namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Agent/Dispatcher extended info
    /// </summary>
    public class AgentExtendedInfo : XmlSerializableEntity
    {
        //OS
        ///root element: info
        private const string ELEMENT_INFO = "info"; 

        //os info
        ///Fully Qualified Domain Name element: FQDN
        private const string ELEMENT_FQDN = "FQDN";
        ///Operating System element: OS
        private const string ELEMENT_OS = "OS";
        ///Operating System Service Pack element: SP
        private const string ELEMENT_SP = "SP";         
        ///Bit version element: bit
        private const string ELEMENT_BIT = "bit"; 
        ///OS suite element: ossuite
        private const string ELEMENT_OSSUITE = "ossuite";
        ///OS type element: ostype
        private const string ELEMENT_OSTYPE = "ostype"; 

        //system info
        ///processor architecture element: procarch
        private const string ELEMENT_PROCARCH = "procarch";         

        /// <summary>
        /// Gets or sets the fully qualified domain name.
        /// </summary>
        /// <value>
        /// The full name of the domain.
        /// </value>
        public string FullyQualifiedDomainName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the OS specification.
        /// </summary>
        /// <value>
        /// The OS specification.
        /// </value>
        public string OS
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the service pack.
        /// </summary>
        /// <value>
        /// The service pack.
        /// </value>
        public int ServicePack
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the bit version.
        /// </summary>
        /// <value>
        /// The bit version.
        /// </value>
        public int BitVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the OS suite.
        /// </summary>
        /// <value>
        /// The OS suite.
        /// </value>
        public int OSSuite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the OS.
        /// </summary>
        /// <value>
        /// The type of the OS.
        /// </value>
        public string OSType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the processor architecture.
        /// </summary>
        /// <value>
        /// The processor architecture.
        /// </value>
        public int ProcessorArchitecture
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the name of the root node.
        /// </summary>
        /// <value>
        /// The name of the root node.
        /// </value>
        public override string RootNodeName => ELEMENT_INFO;

        /// <summary>
        /// Extracts the data from a xml node into the AgentExtended properties.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        /// <returns>
        /// True if succesfull false if unsuccesfull.
        /// </returns>
        public override bool FromXml(XmlNode rootNode)
        {
            bool retVal = false;
            try
            {
                if (rootNode.Name.Equals(ELEMENT_INFO))
                {
                    //fqdn
                    FullyQualifiedDomainName = XmlOperations.GetNodeValue(rootNode, ELEMENT_FQDN);

                    //os
                    OS = XmlOperations.GetNodeValue(rootNode, ELEMENT_OS);
                    ServicePack = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_SP);
                    BitVersion = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_BIT);
                    OSSuite = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_OSSUITE);
                    OSType = XmlOperations.GetNodeValue(rootNode, ELEMENT_OSTYPE);
                    ProcessorArchitecture = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_PROCARCH);

                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Writes the properties info into an XmlNode.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        protected override void ToXml(XmlNode rootNode)
        {
            //fqdn
            XmlOperations.SetNodeValue(rootNode, ELEMENT_FQDN, FullyQualifiedDomainName);

            //OS specific info
            XmlOperations.SetNodeValue(rootNode, ELEMENT_OS, OS);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_SP, ServicePack);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_BIT, BitVersion);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_OSSUITE, OSSuite);
            XmlOperations.SetNodeValue(rootNode, ELEMENT_OSTYPE, OSType);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_PROCARCH, ProcessorArchitecture);
        }
    }
}
