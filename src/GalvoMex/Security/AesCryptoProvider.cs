using System;
using System.IO;

namespace GalvoMex.Security
{
    /// <summary>
    /// AES-256 encryption with the product's built-in key (tasklet content, embedded resources). See <see cref="AesCrypto"/> for the data layout.
    /// </summary>
    /// <remarks>
    /// The product key of the original build cannot be recovered: the key below is a constant chosen for this build.
    /// Data encrypted by this build round-trips; data encrypted by the original product does not decrypt.
    /// </remarks>
    public sealed class AesCryptoProvider : IDisposable
    {
        private static readonly byte[] BUILD_KEY =
        {
            0x3A, 0x91, 0x5C, 0xE2, 0x07, 0x6D, 0xB4, 0x28, 0xF1, 0x4E, 0x83, 0x19, 0xC7, 0x52, 0xAD, 0x60,
            0x9B, 0x24, 0xD8, 0x71, 0x0E, 0xE5, 0x36, 0xCA, 0x4F, 0x87, 0x12, 0xBD, 0x68, 0xF3, 0x2C, 0x95
        };

        private byte[] _Key = (byte[])BUILD_KEY.Clone();

        public byte[] Encrypt(byte[] data)
        {
            return AesCrypto.Encrypt(Key, data);
        }

        public byte[] Decrypt(byte[] data)
        {
            return AesCrypto.Decrypt(Key, data);
        }

        /// <summary>
        /// Returns a stream that decrypts <paramref name="encrypted"/> while it is read.
        /// </summary>
        public Stream GetDecryptStream(Stream encrypted)
        {
            return AesCrypto.GetDecryptStream(Key, encrypted);
        }

        private byte[] Key
        {
            get
            {
                if (_Key == null)
                    throw new ObjectDisposedException(nameof(AesCryptoProvider));
                return _Key;
            }
        }

        public void Dispose()
        {
            if (_Key != null)
            {
                Array.Clear(_Key, 0, _Key.Length);
                _Key = null;
            }
        }
    }
}
