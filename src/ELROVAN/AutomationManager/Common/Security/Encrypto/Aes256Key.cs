using System;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Aes256 key that uses a 32 byte key as key for encryptions.
    /// </summary>
    public class Aes256Key : CryptoKeyBase
    {
        /// <summary>
        /// Gets or sets the GUID key that will be used as key for encryption/ decryption. A hash of the GUID 
        /// is used as the binary key.
        /// </summary>
        public Guid GuidKey { get; set; }

        /// <summary>
        /// Gets or sets the binary (exact 32 byte) key that will be used as key for encryption/ decryption.
        /// </summary>
        public byte[] BinaryKey { get; set; }

        /// <summary>
        /// Ctor for empty Aes256Key with an uninitialized key (GUID nor binary) .
        /// </summary>
        public Aes256Key()
        {
            MyCryptoAlgorithmType = Enums.CryptoType.Aes256;
        }

        /// <summary>
        /// Ctor for Aes256Key with a GUID key.
        /// </summary>
        /// <param name="key">GUID for key creation.</param>
        public Aes256Key(Guid key)
        {
            GuidKey = key;
            MyCryptoAlgorithmType = Enums.CryptoType.Aes256;
        }

        /// <summary>
        /// Ctor for Aes256Key with a binary key.
        /// </summary>
        /// <param name="key">Key as a byte array with a length of 32.</param>
        public Aes256Key(byte[] key)
        {
            BinaryKey = key;
            MyCryptoAlgorithmType = Enums.CryptoType.Aes256;
        }

        /// <summary>
        /// Gets the binary key. If the key is a GUID then its hash will be computed and reversed.
        /// </summary>
        /// <param name="keyBytes">Returns the key bytes.</param>
        /// <returns>Result indicating the success of the operation.</returns>
        public Core.Result GetKeyBytes(out byte[] keyBytes)
        {
            Core.Result result = null;
            keyBytes = null;

            // if we have a guid use an hash of guid instead of the key
            if (GuidKey.IsValid())
            {
                result = Aes256Algorithm.ComputeHash(GuidKey, out keyBytes);

                if (result.IsOk)
                {
                    Array.Reverse(keyBytes);
                }
            }
            else
            {
                if (BinaryKey != null && BinaryKey.Length != 0)
                {
                    keyBytes = BinaryKey;
                    result = Core.Result.OKResult;
                }
                else
                {
                    result = new Core.FailedResult(Common.Resources.AES_KEY_EMPTY);
                }
            }

            return result;
        }
    }
}
