/*
 * Encrypts and decrypts byte arrays and streams with AES in CBC mode with PKCS7 padding, using a
 * fresh random IV for each encryption that is written in front of the cipher text. Decrypt and
 * GetDecryptStream read that IV back from the first 16 bytes, so output from Encrypt is the only
 * input layout they accept. CreateAes is the shared setup; the key length is checked by the Aes
 * key setter, which throws for sizes other than 16, 24 or 32 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GalvoMex.Security
{
    /// <summary>
    /// AES (CBC, PKCS7) encryption with a caller-supplied key of 16, 24 or 32 bytes.
    /// Encrypted data is laid out as the 16-byte random IV followed by the cipher text.
    /// </summary>
    public static class AesCrypto
    {
        private const int IV_SIZE = 16;

        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV goes out before any cipher text. For example, 20 bytes of data pad to
                    // 32 cipher bytes, giving 48 bytes in all; 16 bytes of data also give 48,
                    // because PKCS7 then adds a whole padding block.
                    output.Write(aes.IV, 0, IV_SIZE);
                    // The CryptoStream must be disposed before ToArray so that the final padded
                    // block is flushed. MemoryStream.ToArray still works after the CryptoStream
                    // closes it.
                    using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cryptoStream.Write(data, 0, data.Length);

                    return output.ToArray();
                }
            }
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            using (var input = new MemoryStream(data, false))
            using (var cryptoStream = GetDecryptStream(key, input))
            using (var output = new MemoryStream())
            {
                cryptoStream.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads the IV from the start of <paramref name="encrypted"/> and returns a stream that yields the decrypted data.
        /// </summary>
        public static Stream GetDecryptStream(byte[] key, Stream encrypted)
        {
            if (encrypted == null)
                throw new ArgumentNullException(nameof(encrypted));

            var iv = new byte[IV_SIZE];
            int read = 0, count;
            // Stream.Read may return fewer bytes than asked, so the loop reads until the full IV
            // arrives or the stream ends. This leaves the stream positioned at the first cipher
            // byte.
            while (read < IV_SIZE && (count = encrypted.Read(iv, read, IV_SIZE - read)) > 0)
                read += count;

            if (read < IV_SIZE)
                throw new CryptographicException("The encrypted data is too short.");

            using (var aes = CreateAes(key))
                return new CryptoStream(encrypted, aes.CreateDecryptor(aes.Key, iv), CryptoStreamMode.Read);
        }

        private static Aes CreateAes(byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            return aes;
        }
    }
}
