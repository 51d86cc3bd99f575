/*
 * Extends AuthorizationEntity with an encrypted password and its encryption type, read from and
 * written to the same XML node as the base fields. Both directions run the base step first and
 * stop there for Windows authentication. As a result, the password element and its type attribute
 * exist only for the other authentication types.
 */
#region Directives
using System;
using GalvoMex;
using System.Xml;

#endregion

namespace ELROVAN.AutomationManager.Entities.Security
{
    public class AuthenticationEntity  : AuthorizationEntity
    {
        #region Constants
        private const string ELEMENT_WISDOM_PASSWORD = "password";
        private const string ATTRIBUTE_ENCRYPTION_TYPE = "type";
        #endregion
        #region Enumerations
        public enum enuRemoteEncryptionTypes
        {
            Wisdom = 0,
            ROA_AES256 = 1

        }
        #endregion
        #region Properties
        public string WisdomPasswordEncrypted { get; set; }
        public enuRemoteEncryptionTypes RemoteEncryptionType { get; private set; }
        public byte[] SharedSecret { get; set; }
        #endregion
        #region Constructors
        public AuthenticationEntity()
        {
            WisdomPasswordEncrypted = string.Empty;
        }
        /// <summary>
        /// Hides the base FromXml. Because LoadFromXml is virtual, the call reaches the override
        /// below and reads the password as well as the base fields.
        /// </summary>
        public static AuthenticationEntity FromXml(XmlNode authorizationNode)
        {
            var authorization = new AuthenticationEntity();
            authorization.LoadFromXml(authorizationNode);
            return authorization;
        }
        #endregion
        #region Protected Methods
        protected override void LoadFromXml(XmlNode authenticationNode)
        {
            XmlNode wisdomPasswordNode = null;
            try
            {
                // The base call must come first because it sets AuthenticationType, which the next
                // check relies on. It catches its own exceptions, so a base failure does not stop
                // this method.
                base.LoadFromXml(authenticationNode);
                if(AuthenticationType == AuthorizationEntity.AuthenticationTypes.Windows){
                    // For Windows accounts the password stays empty and RemoteEncryptionType keeps
                    // its default, Wisdom.
                    return;
                }
                WisdomPasswordEncrypted = XmlOperations.GetNodeValue(authenticationNode, ELEMENT_WISDOM_PASSWORD, string.Empty);
                wisdomPasswordNode = authenticationNode.SelectSingleNode(ELEMENT_WISDOM_PASSWORD);
                // The attribute is read from the password element itself, not from the root node,
                // with Wisdom given as the default value.
                RemoteEncryptionType = XmlOperations.GetEnumAttributeValue(wisdomPasswordNode, ATTRIBUTE_ENCRYPTION_TYPE, enuRemoteEncryptionTypes.Wisdom, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public override void ToXml(XmlNode authenticationNode)
        {
            XmlNode rootNode = authenticationNode;
            base.ToXml(rootNode);
            if (AuthenticationType == AuthorizationEntity.AuthenticationTypes.Windows)
            {
                return;
            }

            // SetNodeValue returns the password element, and the type attribute is set on that
            // element, which is where LoadFromXml looks for it.
            XmlNode wisdomPasswordNode = XmlOperations.SetNodeValue(authenticationNode, ELEMENT_WISDOM_PASSWORD, WisdomPasswordEncrypted);
            XmlOperations.SetEnumAttributeValue(wisdomPasswordNode, ATTRIBUTE_ENCRYPTION_TYPE, RemoteEncryptionType);

        }
        #endregion
    }
}
