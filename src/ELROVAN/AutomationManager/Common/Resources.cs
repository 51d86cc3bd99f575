namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Fixed strings of the encryption classes: the encryption header format (Header), messages and the keys of the
    /// stored database credentials. The values were chosen for this build (the product's own values cannot be recovered).
    /// </summary>
    public static class Resources
    {
        // Encrypted value: ENCRYPTION_HEADER_PREFIX + TEST_HEADER + "{size=N;ver=V;crypt=name}" + Base64 data, where N is the
        // length of all before the data. TEST_HEADER is part of a format string and of the parsed items: it stays empty.
        public const string TEST_HEADER = "";
        public const string TEST_HEADER_FORMAT = "{" + Security.Encrypto.Header.ENCRYPTION_HEADER_PREFIX + "{0}{1}";
        public const string ENCRYPTION_HEADER_SIZE = "size";
        public const string ENCRYPTION_HEADER_VERSION = "ver";
        public const string ENCRYPTION_HEADER_CRYPT = "crypt";
        public const string ENCRYPTION_HEADER_END = ";";

        public const string NO_HEADER_FOUND = "No encrypted data to read the encryption header from.";
        public const string PREFIX_NOT_FOUND_IN_FIRST_32 = "The size of the encryption header was not found at its start.";
        public const string HEADER_LONGER_THAN_DATA = "The encryption header is longer than the encrypted data.";
        public const string UNKNOWN_CRYPTO_TYPE = "The encryption header names an unknown crypto type.";
        public const string INCOMPLETE_HEADER = "The encryption header is incomplete (size: {0}, version: {1}, crypt: {2}).";

        // Keys (legacy crypto) of the database user name and password.
        public const string ENCRYPTION_KEY_DBUSER = "ELROVAN-AM-DbUser-2a";
        public const string ENCRYPTION_KEY_DBPASSWORD = "ELROVAN-AM-DbPassword-2a";

        public const string AES_KEY_EMPTY = "The AES-256 key is empty.";
        public const string CRYPT_KEY_EMPTY = "The crypt key is empty.";
        public const string CRYPTOMANAGER_ENCRYPT = "Encryption failed.";

        // Operation names for CryptoManager.TraceEncryption.
        public const string CRYPTO_ENCRYPT_STRING = "EncryptString";
        public const string CRYPTO_ENCRYPTION_EX = "EncryptEx";
        public const string CRYPTO_DECRYPT_STRING = "DecryptString";
    }
}
