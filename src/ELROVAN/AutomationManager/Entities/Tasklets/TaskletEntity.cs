/*
 * Converts a tasklet definition to XML and back. ToXmlDocument creates a UTF-16 document, and
 * ToXml fills it with id and version attributes, a details node holding metadata, action info and
 * icons (icons as base64 CDATA), a flags node, and a copy of the Settings root that carries
 * EncodedContent as base64. All three public FromXml entry points call one private parser that
 * reads the same layout back. In file mode that parser returns the content as UTF-16 bytes through
 * an out parameter rather than base64-decoding it into EncodedContent. Parsing returns null unless
 * a settings content node is found and read.
 */
using System;
using System.Xml;
using GalvoMex;

using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletEntity : TaskletExtract
    {
        private const string ROOTNODENAME = "task";

        public TaskletIcon Icon16 { get; set; }
        public TaskletIcon Icon32 { get; set; }
        public ModuleInfo ModuleInfo { get; set; }
        public byte[] EncodedContent { get; set; }
        public TaskletMetadata Metadata { get; set; }
        public XmlDocument Settings { get; set; }

        /// <summary>
        /// Icons, module info and metadata are created up front, so ToXml and FromXml can write
        /// into them directly. Settings and EncodedContent stay null until they are assigned.
        /// </summary>
        public TaskletEntity()
        {
            Icon16 = new TaskletIcon();
            Icon32 = new TaskletIcon();
            ModuleInfo = new ModuleInfo();
            Metadata = new TaskletMetadata();
        }

        /// <summary>
        /// The root element name is built with string.Format from two StringEncryption values, and
        /// ToXml then writes the tasklet under that root.
        /// </summary>
        public XmlDocument ToXmlDocument()
        {
            XmlDocument doc = XmlOperations.CreateDocument(string.Format(StringEncryption.ItemFullName, StringEncryption.Tasklet), XmlEncodingType.UTF_16);

            ToXml(doc.DocumentElement);

            return doc;
        }

        /// <summary>
        /// Preconditions: taskletNode must belong to a document, because its OwnerDocument creates
        /// the CDATA sections. Settings must be set and have a root element. EncodedContent must
        /// not be null, because Convert.ToBase64String throws ArgumentNullException on null.
        /// </summary>
        public void ToXml(XmlNode taskletNode)
        {
            XmlAttribute attributeId = XmlOperations.CreateGuidAttribute(taskletNode, StringEncryption.TaskletId, Identifier);            
            XmlAttribute attributeVersion = XmlOperations.CreateIntAttribute(taskletNode, StringEncryption.TaskletVersion, Version.Version);
            XmlAttribute attributeMinVersion = XmlOperations.CreateIntAttribute(taskletNode, StringEncryption.TaskletMinVersion, Version.MinimumAutoUpgradableVersion);

            XmlNode detailsNode = XmlOperations.CreateNode(taskletNode, StringEncryption.TaskletNodeDetails);

            // attributes and its values
            XmlOperations.CreateBoolAttribute(detailsNode, StringEncryption.TaskletEnabled, Enabled);
            XmlOperations.CreateDateTimeAttribute(detailsNode, StringEncryption.TaskletLastModifiedOn, Version.LastModifiedOn);

            XmlOperations.SetNodeValue(detailsNode, StringEncryption.TaskletName, Name);
            XmlOperations.SetGuidNodeValue(detailsNode, StringEncryption.TaskletAddOnId, AddOnGUID);
            XmlOperations.SetGuidNodeValue(detailsNode, StringEncryption.TaskletHelpFileId, HelpFileGUID);
            XmlOperations.SetLongNodeValue(detailsNode, StringEncryption.TaskletHelpFileContextId, HelpFileContextId);

            XmlNode metadata = XmlOperations.CreateNode(detailsNode, StringEncryption.TaskletNodeMetadata);
            Metadata.ToXml(metadata);

            XmlOperations.SetNodeValue(detailsNode, StringEncryption.TaskletSubject, ActionInfo.Subject);
            XmlOperations.SetNodeValue(detailsNode, StringEncryption.TaskletVerb, ActionInfo.Verb);
            XmlOperations.SetIntNodeValue(detailsNode, StringEncryption.TaskletVerbOrder, ActionInfo.VerbOrder);
            XmlOperations.SetNodeValue(detailsNode, StringEncryption.TaskletCategory, ActionInfo.Category);

            XmlNode icons = XmlOperations.CreateNode(detailsNode, StringEncryption.TaskletNodeIcon);

            XmlNode icon16Node = XmlOperations.CreateNode(icons, StringEncryption.TaskletIconNode16);
            XmlOperations.SetAttributeValue(icon16Node, StringEncryption.TaskletIconAttributeKey, this.Icon16.Key);
            // The key attribute is always written, but CDATA only when there is icon data. On
            // reading, a node with no CDATA child therefore gets null IconData.
            if (this.Icon16.HasIconData)
            {
                XmlCDataSection icon16CDataSection = taskletNode.OwnerDocument.CreateCDataSection(System.Convert.ToBase64String(this.Icon16.IconData));
                icon16Node.AppendChild(icon16CDataSection);
            }

            XmlNode icon32Node = XmlOperations.CreateNode(icons, StringEncryption.TaskletIconNode32);
            XmlOperations.SetAttributeValue(icon32Node, StringEncryption.TaskletIconAttributeKey, this.Icon32.Key);
            if (this.Icon32.HasIconData)
            {
                XmlCDataSection icon32CDataSection = taskletNode.OwnerDocument.CreateCDataSection(System.Convert.ToBase64String(this.Icon32.IconData));
                icon32Node.AppendChild(icon32CDataSection);
            }

            XmlNode flags = XmlOperations.CreateNode(taskletNode, StringEncryption.TaskletNodeFlags);
            XmlOperations.CreateNode(flags, StringEncryption.TaskletNodeAutomator, StringEncryption.YesString);
            XmlOperations.CreateEnumNode(flags, StringEncryption.TaskletFlagsName, Flags);
            XmlOperations.CreateNode(flags, StringEncryption.TaskletDescription, Description);
            // Enabled is written twice: as an attribute on the details node and as a yes/no node
            // under flags. FromXml reads the attribute first and then overwrites it with the flags
            // node whenever flags exists.
            XmlOperations.CreateBoolNode(flags, StringEncryption.TaskletEnabled, Enabled, GalvoMex.ExtensionMethods.BooleanStringRepresentation.YesNo);

            // Settings data
            var settings = taskletNode.AppendChild(taskletNode.OwnerDocument.ImportNode(Settings.DocumentElement, true));
            // ImportNode with deep set to true copies the Settings root into this document. The
            // content node is added to that copy, so the caller's Settings document is left
            // unchanged.
            var settingsNode = XmlOperations.CreateNode(settings, StringEncryption.TaskletNodeContent);
            // The non-file FromXml path reverses this with Convert.FromBase64String, so
            // EncodedContent survives a round trip byte for byte.
            XmlCDataSection settingsCDataSection = taskletNode.OwnerDocument.CreateCDataSection(System.Convert.ToBase64String(EncodedContent));
            settingsNode.AppendChild(settingsCDataSection);
        }

        /// <summary>
        /// A null document yields a null result with null content. On success, contentData holds
        /// the content as UTF-16 bytes, and the returned tasklet's EncodedContent is null.
        /// </summary>
        public static TaskletEntity FromTskFileXml(XmlDocument taskletDoc, out byte[] contentData)
        {
            if (taskletDoc == null)
            {
                contentData = null;
                return null;
            }

            return FromXml(taskletDoc.DocumentElement, true, out contentData);
        }

        /// <summary>
        /// Returns null for a null document; the content bytes from the shared parser are discarded
        /// because the non-file path never sets them.
        /// </summary>
        public static TaskletEntity FromXml(XmlDocument taskletDoc)
        {
            if (taskletDoc == null) return null;
            byte[] unused;
            return FromXml(taskletDoc.DocumentElement, false, out unused);
        }

        /// <summary>
        /// A null node is handled by the private parser, which returns null.
        /// </summary>
        public static TaskletEntity FromXml(XmlNode taskletNode)
        {
            byte[] unused;
            return FromXml(taskletNode, false, out unused);
        }

        /// <summary>
        /// contentRead alone decides the result. A tasklet is returned only if a settings content
        /// node was found and read in the way the chosen mode requires.
        /// </summary>
        private static TaskletEntity FromXml(XmlNode taskletNode, bool fromTskFile, out byte[] contentData)
        {
            bool contentRead = false;
            contentData = null;
            if (taskletNode == null) return null;

            TaskletEntity tasklet = new TaskletEntity();

            // The details node must exist, because it is dereferenced below without a null check.
            var details = taskletNode.SelectSingleNode(StringEncryption.TaskletNodeDetails);
            tasklet.ActionInfo.Subject = XmlOperations.GetNodeValue(details, StringEncryption.TaskletSubject);
            tasklet.ActionInfo.Verb = XmlOperations.GetNodeValue(details, StringEncryption.TaskletVerb);
            tasklet.ActionInfo.VerbOrder = XmlOperations.GetIntNodeValue(details, StringEncryption.TaskletVerbOrder);

            // This attribute defaults to true, but it is overwritten below (with default false)
            // whenever a flags node is present.
            tasklet.Enabled = XmlOperations.GetBoolAttributeValue(details, StringEncryption.TaskletEnabled,true);
            tasklet.Version.Version = XmlOperations.GetIntAttributeValue(taskletNode, StringEncryption.TaskletVersion);
            tasklet.AddOnGUID = XmlOperations.GetGuidNodeValue(details, StringEncryption.TaskletAddOnId);
            XmlNode metaData = details.SelectSingleNode(StringEncryption.TaskletNodeMetadata);
            tasklet.Metadata.FromXml(metaData);
            tasklet.Version.LastModifiedOn = XmlOperations.GetDateTimeAttributeValue(details, StringEncryption.TaskletLastModifiedOn);
            tasklet.HelpFileGUID = XmlOperations.GetGuidNodeValue(details, StringEncryption.TaskletHelpFileId);
            tasklet.Version.MinimumAutoUpgradableVersion = XmlOperations.GetIntAttributeValue(taskletNode, StringEncryption.TaskletMinVersion);
            tasklet.Identifier = XmlOperations.GetGuidAttributeValue(taskletNode, StringEncryption.TaskletId);
            // When the current category element is missing, the deprecated element name is read
            // instead, so documents that carry only that element still get a category.
            if (details.SelectSingleNode(StringEncryption.TaskletCategory) != null)
            {
                tasklet.ActionInfo.Category = XmlOperations.GetNodeValue(details, StringEncryption.TaskletCategory);
            }
            else
            {
                tasklet.ActionInfo.Category = XmlOperations.GetNodeValue(details, StringEncryption.TaskletCategoryPathDeprecated);
            }
            tasklet.Name = XmlOperations.GetNodeValue(details, StringEncryption.TaskletName);
            tasklet.HelpFileContextId = XmlOperations.GetLongNodeValue(details, StringEncryption.TaskletHelpFileContextId);

            XmlNode icons = details.SelectSingleNode(StringEncryption.TaskletNodeIcon);
            // The icons node is optional. If it is present, both the 16 and the 32 icon nodes must
            // exist, because their FirstChild is read without a null check.
            if (icons != null)
            {                                                        
                XmlNode icon16Node = icons.SelectSingleNode(StringEncryption.TaskletIconNode16);                
                XmlCDataSection icon16CDataSection = icon16Node.FirstChild as XmlCDataSection;
                tasklet.Icon16.Key = XmlOperations.GetAttributeValue(icon16Node, StringEncryption.TaskletIconAttributeKey);
                if (icon16CDataSection != null)
                {
                    tasklet.Icon16.IconData = System.Convert.FromBase64String(icon16CDataSection.Data);
                }
                else
                {
                    tasklet.Icon16.IconData = null;
                }

                XmlNode icon32Node = icons.SelectSingleNode(StringEncryption.TaskletIconNode32);
                XmlCDataSection icon32CDataSection = icon32Node.FirstChild as XmlCDataSection;
                tasklet.Icon32.Key = XmlOperations.GetAttributeValue(icon32Node, StringEncryption.TaskletIconAttributeKey);
                if (icon32CDataSection != null)
                {
                    tasklet.Icon32.IconData = System.Convert.FromBase64String(icon32CDataSection.Data);
                }
                else
                {
                    tasklet.Icon32.IconData = null;
                }
            }
           
            XmlNode flags = taskletNode.SelectSingleNode(StringEncryption.TaskletNodeFlags);
            if (flags != null)
            {
                // A missing or unparsable flags value falls back to TaskFlags.Tasklet.
                tasklet.Flags = XmlOperations.GetEnumNodeValue<TaskFlags>(flags, StringEncryption.TaskletFlagsName,TaskFlags.Tasklet, false);
                tasklet.Description = XmlOperations.GetNodeValue(flags, StringEncryption.TaskletDescription);
                tasklet.Enabled = XmlOperations.GetBoolNodeValue(flags, StringEncryption.TaskletEnabled, false);
            }

            // Tasklet settings 
            XmlNode settings = taskletNode.SelectSingleNode(StringEncryption.ItemSettings);
            if (settings != null)
            {
                // Reparsing OuterXml into a separate UTF-16 document means the removal below
                // changes only this copy, never the caller's document.
                XmlDocument settingsDoc = XmlOperations.CreateDocument(settings.OuterXml, XmlEncodingType.UTF_16);                                                 
                XmlNode settingNode = settingsDoc.DocumentElement.SelectSingleNode(StringEncryption.TaskletNodeContent);
                if (settingNode != null)
                {
                    // The content node is detached so that Settings keeps only the remaining
                    // settings. ToXml later recreates the content node from EncodedContent.
                    settingsDoc.DocumentElement.RemoveChild(settingNode);
                    if (fromTskFile)
                    {
                        // In file mode, CDATA text is taken as it stands, not base64-decoded, and
                        // turned into UTF-16 bytes. For example, the text "AB" becomes the four
                        // bytes 41 00 42 00.
                        XmlCDataSection settingCDataSection = settingNode.FirstChild as XmlCDataSection;
                        if (settingCDataSection != null)
                        {
                            contentData = System.Text.Encoding.Unicode.GetBytes(settingCDataSection.Data);
                            tasklet.EncodedContent = null;
                        }
                        else
                        {
                            // Without CDATA, the first child is treated as XML: it is reparsed
                            // into a document and that document's OuterXml is encoded as UTF-16.
                            // The content node must therefore have a child here.
                            XmlDocument contentDoc = XmlOperations.CreateDocument(settingNode.FirstChild.OuterXml, XmlEncodingType.UTF_16);
                            contentData = System.Text.Encoding.Unicode.GetBytes(contentDoc.OuterXml);
                            tasklet.EncodedContent = null;
                        }
                        contentRead = true;
                    }
                    else
                    {
                        // The non-file path accepts only a CDATA child, base64-decoded into
                        // EncodedContent. Any other content leaves contentRead false, so the whole
                        // parse returns null.
                        XmlCDataSection settingCDataSection = settingNode.FirstChild as XmlCDataSection;
                        if (settingCDataSection != null)
                        {
                            byte[] encodedContent = System.Convert.FromBase64String(settingCDataSection.Data);
                            tasklet.EncodedContent = encodedContent;
                            contentData = null;
                            contentRead = true;
                        }
                    }
                    // Settings is assigned only on success, so a tasklet that is returned always
                    // has both Settings and either EncodedContent or contentData.
                    if (contentRead)
                    {
                        tasklet.Settings = settingsDoc;
                    }
                }
            }

            // A missing settings node, a missing content node, or non-CDATA content in non-file
            // mode all make the result null, even when every other field parsed.
            return contentRead ? tasklet : null;
        }
    }
}
