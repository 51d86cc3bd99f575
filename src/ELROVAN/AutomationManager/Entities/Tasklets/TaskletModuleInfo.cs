/*
 * Identifies the module a tasklet belongs to by GUID, name, folder path, version and version
 * comment, and maps these fields to and from child elements of a ModuleInfo node. FromXml either
 * reads all five values or, when the node is absent, resets them to the same defaults the
 * constructor sets.
 */
using GalvoMex;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletModuleInfo
    {
        public Guid ModuleGuid { get; set; }
        public string ModuleName { get; set; }       
        public string ModuleFolderPath { get; set; }
        public string ModuleVersion { get; set; }
        public string ModuleVersionComment { get; set; }

        public TaskletModuleInfo()
        {
            InitProperties();
        }

        public void ToXml(XmlNode moduleInfoNode)
        {
            XmlOperations.SetGuidNodeValue(moduleInfoNode, "ModuleGuid", ModuleGuid);
            XmlOperations.SetNodeValue(moduleInfoNode, "ModuleName", ModuleName);
            // The folder path is stored under the element name ModulePath, and FromXml reads that
            // same name, so both sides must change together to stay compatible with XML already
            // written.
            XmlOperations.SetNodeValue(moduleInfoNode, "ModulePath", ModuleFolderPath);
            XmlOperations.SetNodeValue(moduleInfoNode, "ModuleVersion", ModuleVersion);
            XmlOperations.SetNodeValue(moduleInfoNode, "ModuleVersionComment", ModuleVersionComment);
        }

        public void FromXml(XmlNode moduleInfoNode)
        {
            if ( moduleInfoNode != null )
            {
                // The GUID goes through dedicated Guid helpers on both sides rather than plain
                // string values.
                ModuleGuid = XmlOperations.GetGuidNodeValue(moduleInfoNode, "ModuleGuid");
                ModuleName = XmlOperations.GetNodeValue(moduleInfoNode, "ModuleName");
                ModuleFolderPath = XmlOperations.GetNodeValue(moduleInfoNode, "ModulePath");
                ModuleVersion = XmlOperations.GetNodeValue(moduleInfoNode, "ModuleVersion");
                ModuleVersionComment = XmlOperations.GetNodeValue(moduleInfoNode, "ModuleVersionComment");
            }
            else
            {
                InitProperties();
            }
        }

        private void InitProperties()
        {
            ModuleGuid = Guid.Empty;
            ModuleName = string.Empty;
            ModuleFolderPath = string.Empty;
            ModuleVersion = string.Empty;
            ModuleVersionComment = string.Empty;
        }
    }
}
