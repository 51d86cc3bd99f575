using System.Security;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public partial class ServiceSetting
    {
        /// <summary>
        /// Returns the logon password (kept AES encrypted) encrypted again: for <see cref="CryptoType.DBUSER"/> with the
        /// database password key, as the logon name is; otherwise with the AES key only.
        /// </summary>
        public string GetEncryptedPassword(CryptoType cryptotype)
        {
            string result = string.Empty;
            var aes256Key = new Aes256Key(EncryptionKeyProvider.Instance.BinaryCryptoKey);

            if (!(bool)new CryptoManager().Decrypt(LogonPassword, new CryptoKeyBase[] { aes256Key }, out SecureString decryptedPassword))
                return result;

            CryptoKeyBase[] keys = cryptotype == CryptoType.DBUSER
                ? new CryptoKeyBase[] { new OldCryptoKeys(_EncryptionKeyDbpassword, false), aes256Key }
                : new CryptoKeyBase[] { aes256Key };

            new CryptoManager().Encrypt(decryptedPassword, keys, out result);
            return result;
        }
    }
}
