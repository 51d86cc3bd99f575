using System;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Provides all the static keys used for the encryption of users/password. Old and new versions.
    /// </summary>
    public class EncryptionKeyProvider : Singleton<EncryptionKeyProvider>, IEncryptionKeyProvider
    {
        #region Static fields

        private static readonly string _EncryptionKeyDbuser = Common.Resources.ENCRYPTION_KEY_DBUSER;
        private static readonly string _EncryptionKeyDbpassword = Common.Resources.ENCRYPTION_KEY_DBPASSWORD;
        private static readonly int _CryptoKey = 14071977;

        #endregion

        private CryptoType _cryptoType;

        private Guid _cryptoKey = Guid.Empty;
        
        /// <summary>
        /// Singleton. Hide default ctor
        /// </summary>
        private EncryptionKeyProvider()
        {
        }

        #region Instance Properties

        #region Crypto Keys

        public string UserNameKey
        {
            get { return _EncryptionKeyDbuser; }
        }

        public string PasswordKey
        {
            get { return _EncryptionKeyDbpassword; }
        }

        #endregion

        #region Legacy Crypto Keys

        /// <summary>
        /// This function will be used to decrypt usernames that were encrypted with a version before 4.4. This is
        /// the second key to the crypto algorithm used before 4.4.
        /// </summary>
        public int CryptoKey { get { return _CryptoKey; } }

        /// <summary>
        /// This function will be used to decrypt usernames that were encrypted with a version before 4.4. Users encrypted with later versions
        /// will be encrypted with the extended crypto algorithm. This is the first key to that algorithm.
        /// </summary>
        public long LegacyExKey { get { return _CryptoKey; } }

        /// <summary>
        /// First key used in the legacy crypto algorithm.
        /// </summary>
        public string LegacyKey { get { return string.Empty; } }

        #endregion

        #region Local Crypto

        /// <summary>
        /// A guid based on <see cref="Environment.MachineName"/>, to ensure strings are not exchangeable between clients. See <see cref="Guid.Empty"/> as well.
        /// </summary>
        public Guid LocalGuidCryptoKey { get; set; }

        /// <summary>
        /// The type of crypto that is used by the GetLocalStringDecrypted and GetLocalStringEncrypted functions.
        /// </summary>
        public CryptoType CryptoType
        {
            get { return _cryptoType; }
            set { _cryptoType = value; }
        }

        /// <summary>
        /// Binary key. Only used when <see cref="CryptoType"/> is set to <see cref="ELROVAN.AutomationManager.Enums.CryptoType.Aes256"/>. <para> </para>
        /// May only be 32 bytes long to generate a 256 bit CryptoKey.
        /// </summary>
        public byte[] BinaryCryptoKey { get; set; }

        #endregion

        #endregion Instance Properties
    }
}
