using System.Security.Cryptography;

namespace GalvoMex.Security
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, polynomial 0xEDB88320, as used by zip) as a <see cref="HashAlgorithm"/>.
    /// The hash is the big-endian form of <see cref="CRCValue"/>.
    /// </summary>
    public class CRC32 : HashAlgorithm
    {
        private static readonly uint[] _Table = CreateTable();

        private uint _Crc = 0xFFFFFFFF;

        public CRC32()
        {
            HashSizeValue = 32;
        }

        /// <summary>
        /// The CRC of the data hashed so far (final after ComputeHash / TransformFinalBlock).
        /// </summary>
        public uint CRCValue { get; private set; }

        public override void Initialize()
        {
            _Crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            var crc = _Crc;
            for (var i = ibStart; i < ibStart + cbSize; i++)
                crc = _Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            _Crc = crc;
            CRCValue = ~crc;
        }

        protected override byte[] HashFinal()
        {
            CRCValue = ~_Crc;
            _Crc = 0xFFFFFFFF;
            return new[] { (byte)(CRCValue >> 24), (byte)(CRCValue >> 16), (byte)(CRCValue >> 8), (byte)CRCValue };
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
