/*
 * Computes MD5 in managed code as a HashAlgorithm. Input is collected in a 64-byte buffer, and
 * each full block is folded into four 32-bit state words by ProcessBlock. HashFinal appends the
 * MD5 padding and bit length through the same HashCore path, writes the state little-endian as 16
 * bytes, and resets the instance so it can be reused.
 */
using System;
using System.Security.Cryptography;

namespace GalvoMex.Security.BackwardsCompatibility
{
    /// <summary>
    /// A managed MD5 (RFC 1321) for the places that still need MD5 values for compatibility (not for security);
    /// unlike MD5CryptoServiceProvider it also works when the system enforces FIPS algorithms.
    /// </summary>
    public sealed class RESMD5CryptoServiceProvider : HashAlgorithm
    {
        /// <summary>
        /// Left-rotate amounts for each of the 64 steps, applied at the rotation in ProcessBlock.
        /// </summary>
        private static readonly int[] S =
        {
            7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
            5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
            4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
            6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
        };

        /// <summary>
        /// Per-step additive constants. K[i] is floor(|sin(i+1)| * 2^32); for example, sin(1) ≈
        /// 0.84147 gives about 3614090360.
        /// </summary>
        private static readonly uint[] K = CreateConstants();

        private readonly uint[] _State = new uint[4];
        private readonly byte[] _Buffer = new byte[64];
        private int _BufferLength;
        /// <summary>
        /// Count of bytes hashed, padding included, since the last Initialize.
        /// </summary>
        private long _TotalLength;

        public RESMD5CryptoServiceProvider()
        {
            // Bits; a 128-bit hash is 16 bytes.
            HashSizeValue = 128;
            Initialize();
        }

        public override void Initialize()
        {
            _State[0] = 0x67452301;
            _State[1] = 0xEFCDAB89;
            _State[2] = 0x98BADCFE;
            _State[3] = 0x10325476;
            _BufferLength = 0;
            _TotalLength = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Hashing 100 bytes into an empty buffer processes one 64-byte block and leaves 36
            // bytes buffered.
            _TotalLength += cbSize;
            while (cbSize > 0)
            {
                var count = Math.Min(64 - _BufferLength, cbSize);
                Buffer.BlockCopy(array, ibStart, _Buffer, _BufferLength, count);
                _BufferLength += count;
                ibStart += count;
                cbSize -= count;
                if (_BufferLength == 64)
                {
                    ProcessBlock(_Buffer);
                    _BufferLength = 0;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            // The length is taken before the padding is hashed, because HashCore adds the padding
            // to _TotalLength.
            var bitLength = _TotalLength * 8;
            // Pads to 56 mod 64 and then adds the 8 length bytes. With 10 bytes buffered that is
            // 54 bytes (one block); with 60 buffered it is 68 bytes (two blocks).
            var padding = new byte[(_BufferLength < 56 ? 56 : 120) - _BufferLength + 8];
            padding[0] = 0x80;
            for (var i = 0; i < 8; i++)
                padding[padding.Length - 8 + i] = (byte)(bitLength >> (8 * i));
            HashCore(padding, 0, padding.Length);

            var hash = new byte[16];
            // BlockCopy uses machine byte order, so big-endian hosts reverse each word to get
            // MD5's little-endian output.
            Buffer.BlockCopy(_State, 0, hash, 0, 16);
            if (!BitConverter.IsLittleEndian)
                for (var i = 0; i < 16; i += 4)
                    Array.Reverse(hash, i, 4);

            Initialize();
            return hash;
        }

        private void ProcessBlock(byte[] block)
        {
            var m = new uint[16];
            for (var i = 0; i < 16; i++)
                m[i] = (uint)(block[i * 4] | block[i * 4 + 1] << 8 | block[i * 4 + 2] << 16 | block[i * 4 + 3] << 24);

            uint a = _State[0], b = _State[1], c = _State[2], d = _State[3];
            for (var i = 0; i < 64; i++)
            {
                uint f;
                int g;
                // Steps 0–15, 16–31, 32–47 and 48–63 each use their own mixing function and their
                // own order of message words.
                if (i < 16) { f = (b & c) | (~b & d); g = i; }
                else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
                else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
                else { f = c ^ (b | ~d); g = (7 * i) % 16; }

                var temp = d;
                d = c;
                c = b;
                var x = a + f + K[i] + m[g];
                // S values lie between 4 and 23, so neither shift is 0 or 32.
                b += (x << S[i]) | (x >> (32 - S[i]));
                a = temp;
            }

            _State[0] += a;
            _State[1] += b;
            _State[2] += c;
            _State[3] += d;
        }

        private static uint[] CreateConstants()
        {
            var k = new uint[64];
            for (var i = 0; i < 64; i++)
                k[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
            return k;
        }
    }
}
