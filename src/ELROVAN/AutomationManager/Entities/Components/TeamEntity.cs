/*
 * Builds a team from plain fields plus a properties XML string. The constructor parses the string
 * with LoadProperties, wraps the document in a TeamProperties, and then reads the enabled and
 * autosetprimary flags from that same document. Enabled and AutoSetAsPrimary are copies taken at
 * construction, so setting them later does not write back into Properties.Xml.
 */
using GalvoMex;
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class TeamEntity : IEntity, IMetaData, ITeamMetaData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public TeamProperties Properties { get; private set; }
        public bool AutoSetAsPrimary { get; set; }
        public Guid FolderGuid { get; set; }
        public bool IsGlobal { get; private set; }
        public bool IsStandard { get; private set; }
        public Guid CreatedById { get; private set; }

        public TeamEntity(Guid id, string name, string description, bool isGlobal, bool isStandard, string properties, Guid createdById)
        {
            Id = id;
            Name = name;
            Description = description;
            IsGlobal = isGlobal;
            IsStandard = isStandard;
            CreatedById = createdById;
            // Properties must be assigned before the next two lines, because they read
            // Properties.Xml.DocumentElement. A missing enabled element yields true, and a missing
            // autosetprimary element yields false.
            Properties = new TeamProperties(LoadProperties(properties));
            Enabled = GalvoMex.XmlOperations.GetBoolNodeValue(Properties.Xml.DocumentElement, "enabled", true);
            AutoSetAsPrimary = GalvoMex.XmlOperations.GetBoolNodeValue(Properties.Xml.DocumentElement, "autosetprimary", false);
        }

        #region private methods
        /// <summary>
        /// Null, empty or whitespace input, or input for which CreateDocument yields null, falls
        /// back to a default document with enabled true and autosetprimary false.
        /// </summary>
        private System.Xml.XmlDocument LoadProperties(string properties)
        {
            System.Xml.XmlDocument xmlProperties = null;
            if(!String.IsNullOrWhiteSpace(properties))
            {
                xmlProperties = GalvoMex.XmlOperations.CreateDocument(properties, GalvoMex.XmlEncodingType.UTF_16);
            }

            if(xmlProperties == null)
            {
                xmlProperties = GalvoMex.XmlOperations.CreateDocument("<properties><enabled>true</enabled><autosetprimary>false</autosetprimary></properties>", GalvoMex.XmlEncodingType.UTF_16);
            }

            return xmlProperties;
        }
        #endregion

        #region TeamProperties
        /// <summary>
        /// Typed view over a team's properties document. Every value is parsed once in the
        /// constructor and has a private setter.
        /// </summary>
        public class TeamProperties
        {

            public System.Xml.XmlDocument Xml
            {
                get;
                private set;
            }
            public bool RemoveJobIsProject
            {
                get;
                private set;
            }

            public Guid RemoveJobGuid
            {
                get;
                private set;
            }

            public Guid AddJobGuid
            {
                get;
                private set;
            }

            public bool AddJobIsProject
            {
                get;
                private set;
            }

            public bool LimitAddToTeam
            {
                get;
                private set;
            }

            public bool UseGlobalAllowAddToTeamSetting
            {
                get;
                private set;
            }

            public TeamProperties(System.Xml.XmlDocument properties)
            {
                // Xml keeps the same document instance that was passed in, so later edits made
                // through Xml do not update the parsed values.
                Xml = properties;
                InitProperties(properties);
            }

            private void InitProperties(System.Xml.XmlDocument xmlProperties)
            {
                //init the default values
                AddJobGuid = Guid.Empty;
                // Both guids start empty and both project flags start false, so a missing or
                // unparsable entry leaves that job unset.
                RemoveJobGuid = Guid.Empty;

                //parse add job guid
                if (xmlProperties != null && xmlProperties.DocumentElement != null)
                {
                    //get add job guid
                    string addJobGuidProperty = GalvoMex.XmlOperations.GetNodeValue(xmlProperties.DocumentElement, "addjobguid");
                    if (!String.IsNullOrEmpty(addJobGuidProperty))
                    {
                        // The first character is a prefix and the guid follows it. A value of P
                        // followed by a guid sets AddJobIsProject to true, while any other prefix,
                        // lowercase p included, gives false. If the rest is not a valid guid, both
                        // values keep their defaults.
                        if (addJobGuidProperty.Substring(1).ToGuid().IsValid())
                        {
                            AddJobIsProject = addJobGuidProperty.StartsWith("P");
                            AddJobGuid = addJobGuidProperty.Substring(1).ToGuid();
                        }
                    }

                    //parse remove job guid
                    string removeJobGuidProperty = GalvoMex.XmlOperations.GetNodeValue(xmlProperties.DocumentElement, "removejobguid");
                    if (!String.IsNullOrEmpty(removeJobGuidProperty))
                    {
                        if (removeJobGuidProperty.Substring(1).ToGuid().IsValid())
                        {
                            RemoveJobIsProject = removeJobGuidProperty.StartsWith("P");
                            RemoveJobGuid = removeJobGuidProperty.Substring(1).ToGuid();
                        }
                    }

                    // UseGlobalAllowAddToTeamSetting changes only when an allowaddtoteam element
                    // exists, taking its useglobalsetting attribute with a default of true;
                    // without the element it stays false.
                    if (xmlProperties.DocumentElement.SelectSingleNode("allowaddtoteam") != null)
                    {
                        UseGlobalAllowAddToTeamSetting =
                            GalvoMex.XmlOperations.GetBoolAttributeValue(
                                xmlProperties.DocumentElement.SelectSingleNode("allowaddtoteam"), "useglobalsetting",
                                true);
                    }

                    // LimitAddToTeam reads the text of that same element and is false when the
                    // element is absent.
                    LimitAddToTeam = GalvoMex.XmlOperations.GetBoolNodeValue(xmlProperties.DocumentElement, "allowaddtoteam", false);
                }
            }
        }
        #endregion
    }
}
