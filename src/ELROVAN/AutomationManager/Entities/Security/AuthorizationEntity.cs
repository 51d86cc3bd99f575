/*
 * Holds whom an entity authenticates as: either a Windows user with group memberships, or a named
 * user for the other authentication types. It loads these values from child elements of one XML
 * node. LoadFromXml reads the authentication type first, because that type decides whether the
 * Windows groups or the user name are read. Group names and their types arrive as two
 * pipe-separated strings matched by position. ToXml(string) wraps a new document around the
 * node-based ToXml overload, which AuthenticationEntity overrides.
 */
using System;
using System.Collections.Generic;
using GalvoMex;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Security
{
    public partial class AuthorizationEntity : IEntity
    {
        #region Constants
        public const string ELEMENT_AUTHENTICATION_TYPE = "authtype";
        public const string ELEMENT_WINDOWS_USER = "windowsuser";
        private const string ELEMENT_WINDOWS_GROUPS = "windowsgroups";
        private const string ELEMENT_WINDOWS_GROUPTYPES = "windowsgrouptypes";
        public const string ELEMENT_WISDOM_USER = "user";

        private const string ATTRIBUTE_WINDOWS_USERTYPE = "type";
        #endregion

        #region Enumerations
        public enum AuthenticationTypes
        {
            None = 0,
            Windows = 1,
            Wisdom = 2,
            Local = 3                   //No account of its own: runs as the local service
        }
        #endregion
        #region Properties
        public AuthenticationTypes AuthenticationType { get; set; }
        public WindowsAccount WindowsUser { get; set; }
        public List<WindowsAccount> WindowsGroups { get; private set; }
        public string WisdomUser { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// The defaults are None, a placeholder Windows user with an empty name and Unknown type,
        /// an empty group list and an empty user name, so no property is null after construction.
        /// </summary>
        public AuthorizationEntity()
        {
            AuthenticationType = AuthorizationEntity.AuthenticationTypes.None;
            WindowsUser = new WindowsAccount(string.Empty, WindowsAccountType.Unknown);
            WindowsGroups = new List<WindowsAccount>();
            WisdomUser = string.Empty;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Always builds a fresh instance, so the groups that LoadFromXml appends go into an empty
        /// list.
        /// </summary>
        public static AuthorizationEntity FromXml(XmlNode authorizationNode)
        {
            var authorization = new AuthorizationEntity();
            authorization.LoadFromXml(authorizationNode);
            return authorization;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Fills the class values by the values stored in the XmlNode
        /// </summary>
        /// <param name="authorizationNode">The XmlNode that contains the values for the class</param>
        protected virtual void LoadFromXml(XmlNode authorizationNode)
        {
            string[] windowsGroupTypes = null;
            try
            {
                // Only a non-empty authtype value changes AuthenticationType. An absent or empty
                // one leaves it at None from the constructor, which sends the method into the
                // non-Windows branch below.
                string authType = XmlOperations.GetNodeValue(authorizationNode, ELEMENT_AUTHENTICATION_TYPE);
                if (!string.IsNullOrEmpty(authType))
                {
                    AuthenticationType = StringExtensionMethods.ToEnum(authType, true, AuthenticationTypes.Windows, false);
                }
                // The Windows user is read whatever the authentication type is. Without this
                // element, the placeholder account from the constructor stays.
                XmlNode windowsUserNode = authorizationNode.SelectSingleNode(ELEMENT_WINDOWS_USER);
                if (windowsUserNode != null)
                {
                    WindowsAccountType userType = XmlOperations.GetEnumAttributeValue(windowsUserNode, ATTRIBUTE_WINDOWS_USERTYPE, WindowsAccountType.Unknown, false);
                    WindowsUser = new WindowsAccount(windowsUserNode.InnerText, userType);
                }
                if (AuthenticationType == AuthorizationEntity.AuthenticationTypes.Windows)
                {
                    // Groups and their numeric types are parallel lists: groups "Admins|Ops" with
                    // types "2|1" give Admins the WindowsAccountType for 2 and Ops the one for 1.
                    // If the counts differ, for example types "2", windowsGroupTypes is dropped
                    // and every group gets Unknown.
                    string[] windowsGroups = XmlOperations.GetNodeValue(authorizationNode, ELEMENT_WINDOWS_GROUPS).Split(new Char[] { '|' });
                    windowsGroupTypes = XmlOperations.GetNodeValue(authorizationNode, ELEMENT_WINDOWS_GROUPTYPES).Split(new Char[] { '|' });
                    if (windowsGroups.Length != windowsGroupTypes.Length)
                    {
                        windowsGroupTypes = null;
                    }
                    // The index i is shared by both arrays, so skipping a blank group keeps later
                    // types aligned. For example, "Admins||Ops" needs three type entries, and the
                    // middle one is ignored.
                    for (int i = windowsGroups.GetLowerBound(0); i <= windowsGroups.GetUpperBound(0); i++)
                    {
                        string windowsGroup = windowsGroups[i];
                        if (!string.IsNullOrWhiteSpace(windowsGroup))
                        {
                            var groupType = windowsGroupTypes == null ? WindowsAccountType.Unknown : IntExtensionMethods.ToAnEnum(StringExtensionMethods.ToInt(windowsGroupTypes[i], 0), WindowsAccountType.Unknown, false);
                            WindowsGroups.Add(new WindowsAccount(windowsGroup, groupType));
                        }
                    }
                }
                else
                {
                    // Every type other than Windows, including None and Local, reads the user
                    // element instead, defaulting to an empty string.
                    WisdomUser = XmlOperations.GetNodeValue(authorizationNode, ELEMENT_WISDOM_USER, string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any exception is handed to ExceptionHandler and not rethrown; values set before
                // the failure remain on the object.
                ExceptionHandler.HandleException(ex);
            }
        }
        public System.Xml.XmlDocument ToXml(string rootNodeName)
        {
            // Creates a document whose only element is named rootNodeName, so "auth" gives
            // <auth/>, then lets the node-based ToXml fill it. The name is inserted as-is, so it
            // must be a valid element name.
            XmlDocument updateFileEntityNode = XmlOperations.CreateDocument(string.Format("<{0}/>", rootNodeName), XmlEncodingType.UTF_16);
            ToXml(updateFileEntityNode.DocumentElement);
            return updateFileEntityNode;
        }
        #endregion
    }

}
