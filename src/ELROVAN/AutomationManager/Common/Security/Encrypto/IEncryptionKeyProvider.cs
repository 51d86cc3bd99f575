using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Provides all the static keys used for the encryption of users/password. Old and new versions.
    /// </summary>
    public interface IEncryptionKeyProvider
    {
        /// <summary>
        /// This function will be used to decrypt usernames that were encrypted with a version before 4.4. This is
        /// the second key to the crypto algorithm used before 4.4.
        /// </summary>
        int CryptoKey { get; }

        /// <summary>
        /// This function will be used to decrypt usernames that were encrypted with a version before 4.4. Users encrypted with later versions
        /// will be encrypted with the extended crypto algorithm. This is the first key.
        /// </summary>
        long LegacyExKey { get; }

        /// <summary>
        /// First key used in the legacy crypto algorithm.
        /// </summary>
        string LegacyKey { get; }

        /// <summary>
        /// A guid based on <see cref="System.Environment.MachineName"/>, to ensure strings are not exchangeable between clients. See <see cref="System.Guid.Empty"/> as well.
        /// </summary>
        System.Guid LocalGuidCryptoKey { get; }

        /// <summary>
        /// The type of crypto that is used by the GetLocalStringDecrypted and GetLocalStringEncrypted functions.
        /// </summary>
        CryptoType CryptoType { get; set; }

        /// <summary>
        /// Binary key. Only used when <see cref="CryptoType"/> is set to <see cref="ELROVAN.AutomationManager.Enums.CryptoType.Aes256"/>. <para> </para>
        /// May only be 32 bytes long to generate a 256 bit CryptoKey.
        /// </summary>
        byte[] BinaryCryptoKey { get; set; }
    }
}
