/*
 * Captures one role: its id plus the child node lists of the rights, objectsecurity and
 * foldersecurity elements directly under the given XML node. Each list is set only when its
 * element exists and has children; otherwise it stays null, so readers must check for null.
 */
#region Directives
using System;
using System.Xml;
#endregion

namespace ELROVAN.AutomationManager.Entities.Security
{
    public class SecurityRoleEntity
    {
        /// <summary>
        /// SecurityRoleEntities.ContainsFullAccessRole looks up this id. The field is static, so
        /// all instances share it.
        /// </summary>
        public static Guid FullAccessRoleId = Guid.Empty;
        public Guid RoleId { get; private set; }
        public XmlNodeList Rights { get; private set; }
        public XmlNodeList ObjectSecurity { get; private set; }
        public XmlNodeList FolderSecurity { get; private set; }
        public SecurityRoleEntity(Guid roleId, XmlNode xml)
        {
            RoleId = roleId;

            var rightsNode = xml.SelectSingleNode("rights");
            if (rightsNode != null)
            {
                if (rightsNode.HasChildNodes)
                {
                    // ChildNodes is a live list tied to the source document, so later changes to
                    // that document show through these properties.
                    Rights = rightsNode.ChildNodes;
                }
            }
            var objectsecurityNode = xml.SelectSingleNode("objectsecurity");
            if (objectsecurityNode != null)
            {
                if (objectsecurityNode.HasChildNodes)
                {
                    ObjectSecurity = objectsecurityNode.ChildNodes;
                }
            }
            var foldersecurityNode = xml.SelectSingleNode("foldersecurity");
            if (foldersecurityNode != null)
            {
                if (foldersecurityNode.HasChildNodes)
                {
                    FolderSecurity = foldersecurityNode.ChildNodes;
                }
            }
        }
    }
}
