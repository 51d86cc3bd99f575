/*
 * Builds a new add-on entity from its configuration XML node. Name and pack name fall back to
 * defaults, the core-pack flag and build version are read, and building-block and doc file paths
 * are collected. The tasklets and helpfiles child nodes are kept as raw XML nodes instead of being
 * parsed here.
 */
using System;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public partial class AddOnEntity
    {
        /// <summary>
        /// Fills a new entity from an add-on configuration node (&lt;addon&gt;: name, packname, corepack,
        /// buildversion, buildingblocks/file, docs/file, tasklets, helpfiles).
        /// </summary>
        private static AddOnEntity LoadEntityFromXML(XmlNode addonNode, Guid addonGUID)
        {
            var entity = new AddOnEntity();
            entity.AddOnGUID = addonGUID;
            entity.Name = addonNode.GetNodeValue("name", string.Empty);
            // A missing, empty or whitespace-only name is replaced by DEFAULT_ADDON_NAME; the pack
            // name below follows the same rule.
            if (string.IsNullOrWhiteSpace(entity.Name))
                entity.Name = DEFAULT_ADDON_NAME;
            entity.PackName = addonNode.GetNodeValue("packname", string.Empty);
            if (string.IsNullOrWhiteSpace(entity.PackName))
                entity.PackName = DEFAULT_ADDON_PACKNAME;
            entity.IsCorePackMember = addonNode.GetBoolNodeValue("corepack", false);
            entity.BuildVersion = addonNode.GetNodeValue("buildversion", string.Empty);

            // Each matching file element adds its inner text in document order, so
            // BuildingBlockFiles and DocFiles must already exist on a new entity.
            foreach (XmlNode fileNode in addonNode.SelectNodes("buildingblocks/file"))
                entity.BuildingBlockFiles.Add(fileNode.InnerText);
            foreach (XmlNode fileNode in addonNode.SelectNodes("docs/file"))
                entity.DocFiles.Add(fileNode.InnerText);

            // SelectSingleNode returns null when the child is absent, so both config properties
            // may be null.
            entity.TaskletsConfigXml = addonNode.SelectSingleNode("tasklets");
            entity.EmbeddedHelpFilesConfigXml = addonNode.SelectSingleNode("helpfiles");
            return entity;
        }
    }
}
