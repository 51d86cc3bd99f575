using System;
using System.Security;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Create a SecurityContext containing username and password that can be used to create Impersonation.
    /// </summary>
    public class SecurityContext
    {
        #region Fields

        private readonly string _oldKey = "OBM";
        private readonly bool _isEncrypted;
        private readonly SecureString _password;
        private readonly Guid _netGuid;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; private set; }
        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string PassWord
        {
            get
            {
                if (_isEncrypted)
                {
                    OldCryptoKeys okey = new OldCryptoKeys(_oldKey, false);
                    Aes256Key key = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);
                    SecureString tempPass;
                    new CryptoManager().Decrypt(_password.ToNormalString(), new object[] { okey, key }, out tempPass);
                    if (tempPass != null)
                        return tempPass.ToNormalString();
                }
                return _password.ToNormalString();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityContext"/> class.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="passWord">The pass word.</param>
        /// <param name="isEncrypted">if set to <see langword="true"/> the password is encrpyted.</param>
        /// <param name="netGuid">The network object GUID.</param>
        public SecurityContext(string userName, string passWord, bool isEncrypted, Guid netGuid)
        {
            this.UserName = userName;            
            this._password = passWord.ToSecureString();
            this._isEncrypted = isEncrypted;
            this._netGuid = netGuid;
        }

        #endregion
    }
}
