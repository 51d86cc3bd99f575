using System;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Class responsible for the prepending of a special encoded header that contains information
    /// about the version of the encrypted data and the method with which it was encrypted.
    /// </summary>
    public class Header
    {
        #region Constants

        public const string ENCRYPTION_HEADER_PREFIX = "{015d45e3-c3ab-45e8-98e2-941328a099c8;";
        public const int ENCRYPTION_HEADER_MIN_SIZE = 50;

        private const int LEGACY_ENCRYPTION_VERSION = 0;
        private const int CURRENT_ENCRYPTION_VERSION = 1;

        #endregion

        /// <summary>
        /// Size of the header blob.
        /// </summary>
        public Int32 Size { get; private set; }

        /// <summary>
        /// Gets or sets the version of the encrypted data. This is an increasing number and indicates the generation of encryption.
        /// </summary>
        public Int32 Version { get; set; }

        /// <summary>
        /// Gets or sets the method with which data has been encrypted.
        /// </summary>
        public CryptoType EncryptionMethod { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public Header()
        {
            Size = 0;
            Version = CURRENT_ENCRYPTION_VERSION;
            EncryptionMethod = CryptoType.Unknown;
        }

        /// <summary>
        /// Load the header from the encrypted data blob.
        /// </summary>
        /// <param name="data">encrypted data</param>
        /// <returns>true / false depending on success or failure</returns>
        public bool LoadFromEncryptedValue(byte[] data)
        {
            var result = false;

            try
            {
                Load(data);
                result = true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns a formatted string representing the current set properties of the header.
        /// </summary>
        /// <returns>Format as described.</returns>
        public override string ToString()
        {
            // test header is just something to paste between encrypted strings to make it easier to spot them, but is 
            // not needed for the deserialization. Note that you must update this to keep the right length for the
            // headercode !
            Size = ENCRYPTION_HEADER_PREFIX.Length + Common.Resources.TEST_HEADER.Length + 6 + 2 + 5 + 1 + 7 + EncryptionMethod.ToString().Length + 1;

            return string.Format(Common.Resources.TEST_HEADER +  "{{size={0};ver={1};crypt={2}}}", Size, Version, EncryptionMethod.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// Prepends the header to the encrypted bytes .
        /// </summary>
        /// <param name="encrypted">encrypted without the header</param>
        /// <returns>string formatted - encoded with header prepended</returns>
        public string AddHeader(string encrypted)
        {
            var encryptedBytes = encrypted.GetBytesEncodingAgnostic();
            return string.Format(Common.Resources.TEST_HEADER_FORMAT, ToString(), Convert.ToBase64String(encryptedBytes)); // Pass the special header in front of it so we can detect it later on
        }

        /// <summary>
        /// Removes the header from the formatted encrypted bytes.
        /// </summary>
        /// <param name="formattedBytes">The formatted string.</param>
        /// <param name="encrypted">Resulting output.</param>
        /// <returns>Result indicating the success of the operation.</returns>
        public Result RemoveHeader(byte[] formattedBytes, out byte[] encrypted)
        {
            Result result = null;
            encrypted = null;

            try
            {
                if (Size == 0)
                {
                    var wasRead = LoadFromEncryptedValue(formattedBytes);
                }

                if (Size > 0)
                {
                    // There is a header
                    var encryptedData = formattedBytes.GetStringEncodingAgnostic().Substring(Size);
                    encrypted = Convert.FromBase64String(encryptedData);
                }

                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                encrypted = null;
            }

            return result;
        }

        private void LegacyEncryption()
        {
            Size = 0;
            Version = LEGACY_ENCRYPTION_VERSION;
            EncryptionMethod = CryptoType.Wisdom;
        }

        /// <summary>
        /// Loads a header from the byte data given.
        /// </summary>
        /// <param name="data">Properly formated header string as <see cref="ENCRYPTION_HEADER_PREFIX"/> + "{size = ..; ver = ..; crypt = ..}"</param>
        private void Load(byte[] data)
        {
            var prefixFound = true;

            if (data == null)
            {
                throw new ArgumentNullException(Common.Resources.NO_HEADER_FOUND);
            }

            // Test for the encryption header
            var prefixBytes = ENCRYPTION_HEADER_PREFIX.GetBytesEncodingAgnostic();
            if (prefixBytes.Length >= data.Length)
            {
                LegacyEncryption();
                return;
            }

            for (var i = 0; i < prefixBytes.Length; i++)
            {
                if (prefixBytes[i] != data[i])
                {
                    prefixFound = false;
                    break;
                }
            }

            if (prefixFound == false)
            {
                LegacyEncryption();
                return;
            }

            var prefix = data.GetStringEncodingAgnostic().Substring(0, ENCRYPTION_HEADER_MIN_SIZE);
            var indexOfCloseBrace = prefix.IndexOf(Common.Resources.ENCRYPTION_HEADER_END, ENCRYPTION_HEADER_PREFIX.Length);

            if (indexOfCloseBrace <= 0)
            {
                throw new ArgumentException(Common.Resources.PREFIX_NOT_FOUND_IN_FIRST_32);
            }

            var headerDataOffset = int.Parse(prefix.Substring(ENCRYPTION_HEADER_PREFIX.Length, indexOfCloseBrace - ENCRYPTION_HEADER_PREFIX.Length).Split('=')[1]);

            if (data.Length <= headerDataOffset)
            {
                throw new ArgumentException(Common.Resources.HEADER_LONGER_THAN_DATA);
            }

            var sizeFound = false;
            var versionFound = false;
            var typeFound = false;

            var headerItems = data.GetStringEncodingAgnostic().Substring(0, headerDataOffset).Split(new[] { '{', ';', '}' }, StringSplitOptions.RemoveEmptyEntries);

            // The first item is the header prefix itself
            for (var i = 1; i < headerItems.Length; i++)
            {
                var valueName = headerItems[i].Split('=')[1];

                switch (headerItems[i].Split('=')[0])
                {
                    case Common.Resources.ENCRYPTION_HEADER_SIZE:
                        Size = int.Parse(valueName);
                        sizeFound = true;
                        break;
                    case Common.Resources.ENCRYPTION_HEADER_VERSION:
                        Version = int.Parse(valueName);
                        versionFound = true;
                        break;
                    case Common.Resources.ENCRYPTION_HEADER_CRYPT:
                        CryptoType tmpCryptoType;

                        if (Enum.TryParse(valueName, true, out tmpCryptoType) == false)
                        {
                            throw new ArgumentException(Common.Resources.UNKNOWN_CRYPTO_TYPE);
                        }

                        EncryptionMethod = tmpCryptoType;
                        typeFound = true;
                        break;
                }
            }

            if ((sizeFound && versionFound && typeFound) == false)
            {
                throw new ArgumentException(string.Format(Common.Resources.INCOMPLETE_HEADER, sizeFound, versionFound, typeFound));
            }
        }
    }
}
