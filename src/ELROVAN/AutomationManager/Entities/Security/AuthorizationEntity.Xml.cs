/*
 * Serializes an authorization into an XML node. The authentication type and the Windows user name
 * and type are always written. Then either the Windows groups or the Wisdom user is written,
 * depending on the authentication type.
 */
using System.Linq;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Security
{
    public partial class AuthorizationEntity
    {
        /// <summary>
        /// Writes the class values into the XmlNode (the mirror of LoadFromXml).
        /// </summary>
        public virtual void ToXml(XmlNode authorizationNode)
        {
            XmlOperations.SetNodeValue(authorizationNode, ELEMENT_AUTHENTICATION_TYPE, AuthenticationType.ToString());
            XmlNode windowsUserNode = XmlOperations.SetNodeValue(authorizationNode, ELEMENT_WINDOWS_USER, WindowsUser.Name);
            XmlOperations.SetEnumAttributeValue(windowsUserNode, ATTRIBUTE_WINDOWS_USERTYPE, WindowsUser.Type);
            // Only one branch runs, so this method never touches the element of the branch it
            // skips.
            if (AuthenticationType == AuthenticationTypes.Windows)
            {
                // Names and numeric types are written as two parallel '|'-joined lists in the same
                // order; for example, groups A (type 1) and B (type 2) give "A|B" and "1|2".
                XmlOperations.SetNodeValue(authorizationNode, ELEMENT_WINDOWS_GROUPS, string.Join("|", WindowsGroups.Select(group => group.Name)));
                XmlOperations.SetNodeValue(authorizationNode, ELEMENT_WINDOWS_GROUPTYPES, string.Join("|", WindowsGroups.Select(group => (int)group.Type)));
            }
            else
            {
                XmlOperations.SetNodeValue(authorizationNode, ELEMENT_WISDOM_USER, WisdomUser);
            }
        }
    }
}
