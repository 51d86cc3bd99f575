using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.BuildingBlocks;
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public partial class AddOnEntity
    {

        private const string DEFAULT_ADDON_NAME = "ELROVAN ONE Automation Add-on";
        private const string DEFAULT_ADDON_PACKNAME = "ELROVAN ONE Connector";
        private const string DEFAULT_ADDON_PACKNAME_FULL = "ELROVAN ONE Full Connector";

        #region Properties
        
        public DateTime LastModifiedOn { get; set; }

        public Guid AddOnGUID { get; set; }

        public String Name { get; set; }

        public String PackName { get; set; }

        public bool IsCorePackMember { get; set; }


        public HelpFileEntity HelpFileEntity { get; set; }

        /// <summary>
        /// building blocks (templates) files with their paths
        /// </summary>
        public List<string> BuildingBlockFiles { get; set; }

        public List<string> DocFiles { get; set; }

        /// <summary>
        /// Indicates the version of the tasklet set in the config XML file
        /// </summary>
        public string BuildVersion { get; set; }

        /// <summary>
        /// xml node containing the embedded helpfiles configuration, with Base64 encoded data
        /// </summary>
        public XmlNode EmbeddedHelpFilesConfigXml { get; set; }

        public XmlNode TaskletsConfigXml { get; set; }


        #endregion

        public AddOnEntity()
        {
            this.LastModifiedOn = DateTime.UtcNow;
            this.Name = String.Empty;
            this.PackName = String.Empty;
            this.IsCorePackMember = false;
            this.EmbeddedHelpFilesConfigXml = null;
            this.TaskletsConfigXml = null;
            this.BuildingBlockFiles = new List<String>();
            this.DocFiles = new List<String>();
            this.BuildVersion = String.Empty;
            this.HelpFileEntity = null;
            this.AddOnGUID = Guid.Empty;
        }


        public static AddOnEntity FromConfigXml(XmlNode addonNode)
        {
            if (addonNode == null)
                return null;

            AddOnEntity newEntity = null;

            Guid addonGUID = addonNode.GetGuidNodeValue("guid");
            if (addonGUID.IsValid())
            {
                newEntity = LoadEntityFromXML(addonNode, addonGUID);
            }

            return newEntity;
        }



        /// <summary>
        /// Loads the add-on data from XML node. 
        /// </summary>
        /// <param name="addonNode">add-on package configuration XML node</param>
        /// <returns>new instance filled with data from the passed node or null if load process isn't possible</returns>
        public static AddOnEntity FromEmbeddedPackageXml(XmlNode addonNode)
        {
            if (addonNode == null)
                return null;

            AddOnEntity newEntity = null;

            Guid addonGUID = addonNode.GetGuidNodeValue("guid");
            if (addonGUID.IsValid())
            {
                newEntity = LoadEntityFromXML(addonNode, addonGUID);

                if (newEntity != null)
                {
                    //the entity was loaded, now take the tasklets GUID for the help file
                    Guid taskletGUID = addonNode.GetGuidNodeValue("taskletsguid");
                    if (taskletGUID.IsValid())
                    {
                        newEntity.HelpFileEntity = new HelpFileEntity();
                        newEntity.HelpFileEntity.HelpFileGUID = taskletGUID;
                    }
                }
            }

            return newEntity;
        }

        public static Guid DEFAULT_ADDON_GUID = new Guid("{130B8BF5-AF25-4D66-A8C5-6C8A5A4D9D70}");
    }
 }
