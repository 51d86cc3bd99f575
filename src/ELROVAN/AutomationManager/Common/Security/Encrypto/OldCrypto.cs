/*
 * Performs legacy reversible string encryption whose steps are chosen by the LegacyCryptoTypes
 * value in the supplied keys. Encryption applies the Ex step first and then the normal step, and
 * decryption undoes them in reverse order: normal first, then Ex. Exceptions raised inside each
 * operation are caught and returned as a FailedResult instead of being thrown. The byte-array
 * decrypt overload turns its input into a string and passes it to the string overload.
 */
#region Imports

using System;
using System.Security;

using ELROVAN.AutomationManager.Common.Interfaces;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.Obsolete;
using ELROVAN.AutomationManager.Common;

#endregion

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Legacy reversible password encryption.
    /// </summary>
    public class OldCrypto : CryptoBase, ICryptoAlgorithm
    {
        #region Private Fields

        /// <summary>
        /// Held for the object's lifetime; every encrypt and decrypt call reads the mode, keys,
        /// salt and flags from it.
        /// </summary>
        private readonly OldCryptoKeys _myCryptoKeys;

        #endregion

        #region Public Ctor

        public OldCrypto(OldCryptoKeys cryptoKeys)
        {
            _myCryptoKeys = cryptoKeys;
        }

        #endregion

        #region Automation Manager Encryption

        /// <summary>
        /// With NormalAndEx, the plaintext goes through EncryptEx and that output then goes through
        /// Encrypt; with ExOnly, the EncryptEx output is returned as is; with NormalOnly, the plain
        /// text goes straight to Encrypt. Any other mode leaves the initial FailedResult and an
        /// empty encrypted string.
        /// </summary>
        public Result DoEncrypt(SecureString stringToEncrypt, out string encrypted)
        {
            var result = (Result)new FailedResult(Common.Resources.CRYPTOMANAGER_ENCRYPT);
            encrypted = string.Empty;

            try
            {
                string extended;

                if (_myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.ExOnly || _myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.NormalAndEx)
                {
                    CryptoManager.TraceEncryption(Common.Resources.CRYPTO_ENCRYPTION_EX, CryptoType.Wisdom, stringToEncrypt.ToNormalString());
                    extended = Crypto.EncryptEx(stringToEncrypt, _myCryptoKeys.CryptExKey, _myCryptoKeys.Salt, _myCryptoKeys.ConvertToAnsi);
                }
                else
                {
                    extended = stringToEncrypt.ToNormalString();
                }

                if ((_myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.NormalOnly) || (_myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.NormalAndEx))
                {
                    // Checked only on the paths that use the normal step; an empty key returns a
                    // failure at once, leaving encrypted as the empty string.
                    if (string.IsNullOrEmpty(_myCryptoKeys.CryptKey))
                    {
                        return new FailedResult(Common.Resources.CRYPT_KEY_EMPTY);
                    }

                    encrypted = Crypto.Encrypt(extended, _myCryptoKeys.CryptKey, _myCryptoKeys.ShortEncryption);
                    CryptoManager.TraceEncryption(Common.Resources.CRYPTO_ENCRYPT_STRING, CryptoType.Wisdom, stringToEncrypt.ToNormalString(), string.Empty);
                    result = Result.OKResult;
                }
                else if (_myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.ExOnly)
                {
                    encrypted = extended;
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Reverses DoEncrypt: for NormalAndEx, Decrypt runs first and its output feeds
        /// DecryptExToSecureString. For a mode outside the three known values, the input comes back
        /// unchanged as a SecureString.
        /// </summary>
        public Result DoDecrypt(string stringToDecrypt, out SecureString decrypted)
        {
            try
            {
                switch (_myCryptoKeys.CryptoType)
                {
                    case CryptoManager.LegacyCryptoTypes.NormalOnly:
                    case CryptoManager.LegacyCryptoTypes.NormalAndEx:
                        string normalDecrypted = Crypto.Decrypt(stringToDecrypt, _myCryptoKeys.CryptKey, _myCryptoKeys.ShortEncryption);
                        stringToDecrypt = normalDecrypted;
                        break;
                }

                if (_myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.ExOnly || _myCryptoKeys.CryptoType == CryptoManager.LegacyCryptoTypes.NormalAndEx)
                {
                    decrypted = Crypto.DecryptExToSecureString(stringToDecrypt, _myCryptoKeys.CryptExKey, _myCryptoKeys.Salt, _myCryptoKeys.ConvertToAnsi);
                    CryptoManager.TraceEncryption(Common.Resources.CRYPTO_DECRYPT_STRING, CryptoType.Wisdom, decrypted.ToNormalString());
                }
                else
                {
                    decrypted = stringToDecrypt.ToSecureString();
                }
            }
            catch (Exception ex)
            {
                // The out value is set to null so that callers receive no partially decrypted
                // value on failure.
                decrypted = null;
                return new FailedResult(ex);
            }

            return Result.OKResult;
        }

        public Result DoDecrypt(byte[] bytesToDecrypt, out SecureString decrypted)
        {
            var toDecryptString = bytesToDecrypt.GetStringEncodingAgnostic();
            return DoDecrypt(toDecryptString, out decrypted);
        } 

        #endregion
    }
}
