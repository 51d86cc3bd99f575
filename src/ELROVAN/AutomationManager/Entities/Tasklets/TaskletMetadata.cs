/*
 * Gathers the descriptive data stored with a tasklet: module identity, prerequisites, AMVersion,
 * required variables, a merge flag and an internal reference. ToXml writes each part into its own
 * child element of the metadata node, and FromXml reads the same element names back, handing each
 * sub-object its own child node. Setters are private, so callers fill an instance through FromXml,
 * and the sub-objects are created once in the constructor and refilled in place.
 */
using GalvoMex;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletMetadata
    {
        public TaskletModuleInfo ModuleInfo { get; private set; }
        public TaskPrerequisites Prerequisites { get; private set; }
        public AMVersionInfo AMVersion { get; private set; }
        public TaskletRequiredVariables RequiredVariables { get; private set; }
        public bool MergeWithNativeSubject { get; private set; }
        public string InternalReference { get; private set; }

        /// <summary>
        /// Defaults give a complete, non-null graph, so ToXml works on a new instance without any
        /// prior FromXml call.
        /// </summary>
        public TaskletMetadata()
        {
            ModuleInfo = new TaskletModuleInfo();
            Prerequisites = new TaskPrerequisites();
            AMVersion = new AMVersionInfo();
            RequiredVariables = new TaskletRequiredVariables();
            MergeWithNativeSubject = false;
            InternalReference = "";
        }

        public void ToXml(XmlNode metadataNode)
        {
            ModuleInfo.ToXml(XmlOperations.CreateNode(metadataNode, "ModuleInfo"));
            XmlNode prereqsNode = XmlOperations.CreateNode(metadataNode, "Prerequisites");
            XmlNode amversionNode = XmlOperations.CreateNode(metadataNode, "AMVersion");
            XmlNode reqvarsNode = XmlOperations.CreateNode(metadataNode, "RequiredVariables");
            
            Prerequisites.ToXml(prereqsNode);
            AMVersion.ToXml(amversionNode);
            RequiredVariables.ToXml(reqvarsNode);
            string mergeVal = "false";

            if (MergeWithNativeSubject)
            {
                mergeVal = "true";
            }

            // InternalReference sits one level down under a Properties element, not directly under
            // the metadata node, and FromXml reads it from that same place.
            XmlOperations.CreateNode(XmlOperations.CreateNode(metadataNode, "Properties"), "InternalReference", InternalReference);
            XmlOperations.CreateNode(metadataNode, "MergeWithNativeSubject", mergeVal);
        }

        public void FromXml(XmlNode metadataNode)
        {
            XmlNode prereqsNode = metadataNode.SelectSingleNode("Prerequisites");
            XmlNode amversionNode = metadataNode.SelectSingleNode("AMVersion");
            XmlNode reqvarsNode = metadataNode.SelectSingleNode("RequiredVariables");
            XmlNode propsNode = metadataNode.SelectSingleNode("Properties");
            ModuleInfo.FromXml(metadataNode.SelectSingleNode("ModuleInfo"));

            Prerequisites.FromXml(prereqsNode);
            AMVersion.FromXml(amversionNode);
            RequiredVariables.FromXml(reqvarsNode);

            // The comparison ignores case, so "True" or "TRUE" set the flag while any other text,
            // such as "1" or "yes", does not.
            if (XmlOperations.GetNodeValue(metadataNode, "MergeWithNativeSubject").ToLower() == "true")
            {
                MergeWithNativeSubject = true;
            }
            InternalReference = XmlOperations.GetNodeValue(propsNode, "InternalReference");
        }
    }
}
