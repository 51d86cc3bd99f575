/*
 * Holds a service logon name and password taken from a Setting and returns them in encrypted form.
 * The name is encrypted straight from its plain text. For non-DBUSER registry use, the stored
 * password is first decrypted with the binary AES key, then encrypted again with a key built from
 * a GUID resource.
 */
using Elrovan.Resource;
using System;

using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;

using ELROVAN.AutomationManager.Entities;

using ELROVAN.AutomationManager.Enums;

using GalvoMex;

using System.Security;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public partial class ServiceSetting
    {
        // Properties
        public string LogonName { get; private set; }
        /// <summary>
        /// Taken from Setting.Data1 unchanged; it is not decrypted on construction.
        /// </summary>
        public string LogonPassword { get; private set; }

        private static readonly string _EncryptionKeyDbuser = Resource.Elrovan_common_0137;
        private static readonly string _EncryptionKeyDbpassword = Resource.Elrovan_common_0141;

        // Constructor
        public ServiceSetting(Setting setting)
        {
            // A null Setting throws before either property is set.
            if (setting==null) throw new ArgumentNullException(Resource.Elrovan_common_0824);
            this.LogonName = setting.Value;
            this.LogonPassword = setting.Data1;
        }
        /// <summary>
        /// Return encrypted logon name
        /// </summary>

        public string GetEncryptedLogonName()
        {
            string result;
            var key1 = new OldCryptoKeys(_EncryptionKeyDbuser, false);
            var key2 = new Aes256Key(EncryptionKeyProvider.Instance.BinaryCryptoKey);

            // Both keys go to a single Encrypt call as one key array.
            new CryptoManager().Encrypt(LogonName.ToSecureString(), new CryptoKeyBase[] { key1, key2 },out result); // only for dbuser
            return result;
        }

        public string GetEncryptedLogonNameForRegistry(CryptoType cryptotype)
        {
            string result=string.Empty;

            // DBUSER reuses the two-key encryption of GetEncryptedLogonName; every other type uses
            // only the GUID-based key.
            if (cryptotype == CryptoType.DBUSER)
                result = GetEncryptedLogonName();
            else
            {
                var key2 = new Aes256Key(Guid.Parse(Resource.Elrovan_common_0568));
                new CryptoManager().Encrypt(LogonName.ToSecureString(), key2, out result);
            }
            return result;
        }

        public string GetEncryptedPasswordForRegistry(CryptoType cryptotype)
        {
            string result = string.Empty;

            if (cryptotype == CryptoType.DBUSER)
                result = GetEncryptedPassword(cryptotype);
            else
            {
                //Logonpassword is kept encoded in a different way than the logonname, decypt it and encrypt it again.
                //First decrypt:
                Aes256Key aes256Key = new Aes256Key(EncryptionKeyProvider.Instance.BinaryCryptoKey);
                bool decryptresult = (bool)new CryptoManager().Decrypt(LogonPassword, new CryptoKeyBase[] { aes256Key }, out SecureString decryptedPassword);

                // If decryption fails, the empty string set at the start is returned rather than
                // an exception.
                if (!decryptresult)
                    return result;

                //Reencrypt for registry usage:
                var key2 = new Aes256Key(Guid.Parse(Resource.Elrovan_common_0568));
                new CryptoManager().Encrypt(decryptedPassword, new CryptoKeyBase[] { key2 }, out result);
            }
            return result;
        }
    }
}
