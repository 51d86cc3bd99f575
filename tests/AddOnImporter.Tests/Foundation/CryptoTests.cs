/*
 * Exercises the encryption, hashing and compression helpers end to end. The stored-password tests
 * switch the shared key provider's active crypto type. They encrypt with a list holding keys of
 * both kinds, check the header type read back from the ciphertext, and decrypt with the same list.
 * The provider setting is restored afterwards because it lives on a singleton that other tests
 * read. Further tests cover the iteration-prefixed password hash, keyless encryption,
 * compress-then-AES packaging of byte arrays, fixed digest values, a CRC32 and an inflater fed one
 * byte per read.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.ZLib;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using GalvoMex.Security;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class CryptoTests
    {
        /// <summary>
        /// Read once from the shared provider so every legacy key in the theory data and the tests
        /// uses the same extra key value.
        /// </summary>
        private static readonly long LegacyExKey = Singleton<EncryptionKeyProvider>.Instance.LegacyExKey;

        // The legacy "short" encryption keeps one byte a character: ASCII text only.
        public static TheoryData<CryptoType, CryptoKeyBase, CryptoType, string> KeySets => new TheoryData<CryptoType, CryptoKeyBase, CryptoType, string>
        {
            { CryptoType.Aes256, new Aes256Key(Guid.NewGuid()), CryptoType.Aes256, "S3cret pässword!" },
            { CryptoType.Aes256, new Aes256Key(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray()), CryptoType.Aes256, "S3cret pässword!" },
            { CryptoType.OldCryptoNormal, new OldCryptoKeys(LegacyExKey, useMsCompatibility: true), CryptoType.Wisdom, "S3cret pässword!" },
            { CryptoType.OldCryptoNormal, new OldCryptoKeys(LegacyExKey, "Db-Password-Key", useMsCompatibility: true, useBackwardSalt: true), CryptoType.Wisdom, "S3cret pässword!" },
            { CryptoType.OldCryptoNormal, new OldCryptoKeys("lDtW7nsvU1tJGMrr", true), CryptoType.Wisdom, "S3cret password!" },
        };

        /// <summary>
        /// KeySets pairs each active type and key with the header expected in the output: the
        /// legacy OldCryptoNormal setting is expected to produce a Wisdom header, and AES an Aes256
        /// header.
        /// </summary>
        [Theory, MemberData(nameof(KeySets))]
        public void StoredPasswordSurvivesEncryptThenDecrypt(CryptoType active, CryptoKeyBase key, CryptoType header, string secret)
        {
            var provider = Singleton<EncryptionKeyProvider>.Instance;
            // CryptoType is state on a singleton, so the old value is saved here and put back in
            // the finally block; leaving it changed would alter the active type for later tests.
            var previous = provider.CryptoType;
            provider.CryptoType = active;
            try
            {
                var manager = new CryptoManager();
                // A key of the other family goes first in the list, so the header check below
                // shows that the key matching the active type was used, not just the first entry.
                var other = active == CryptoType.Aes256 ? (CryptoKeyBase)new OldCryptoKeys(LegacyExKey, true) : new Aes256Key(Guid.NewGuid());
                Assert.True(manager.Encrypt(secret.ToSecureString(), new[] { other, key }, out string encrypted));
                Assert.NotEqual(secret, encrypted);

                // The crypto type is read from the encrypted text alone, before any key is
                // supplied.
                Assert.True(manager.GetCryptoTypeFromEncryptedString(encrypted, out CryptoType found));
                Assert.Equal(header, found);
                // Decryption gets the same mixed list, so it too has to find the key that fits the
                // header.
                Assert.True(manager.Decrypt(encrypted, new object[] { other, key }, out SecureString decrypted));
                Assert.Equal(secret, decrypted.ToNormalString());
            }
            finally { provider.CryptoType = previous; }
        }

        [Fact]
        public void DecryptFailsWithoutAKeyOfTheHeadersType()
        {
            var manager = new CryptoManager();
            Assert.True(manager.Encrypt("pw".ToSecureString(), new Aes256Key(Guid.NewGuid()), out string encrypted));
            // Only a legacy key is offered for an AES-headed text, so decryption reports false
            // instead of throwing.
            Assert.False(manager.Decrypt(encrypted, new object[] { new OldCryptoKeys(LegacyExKey, true) }, out _));
            // Encryption with a key made by the parameterless constructor reports false.
            Assert.False(manager.Encrypt("pw".ToSecureString(), new Aes256Key(), out _));
        }

        [Fact]
        public void HashesCheckOnlyTheirOwnPassword()
        {
            // The stored hash starts with its iteration count, 1000, followed by a dollar sign.
            Assert.True(ELROVANHash.Hash("letmein", out string hash, 1000));
            Assert.StartsWith("1000$", hash);
            Assert.True(ELROVANHash.CheckHash("letmein", hash));
            Assert.False(ELROVANHash.CheckHash("letmeout", hash));
            // Text not in the stored hash format gives false, not an exception.
            Assert.False(ELROVANHash.CheckHash("letmein", "<not a hash>"));
            // This hash string is 66 characters long and starts with the two characters 01.
            Assert.True(Aes256Algorithm.ComputeHashFromString("abc", out string sha) && sha.StartsWith("01") && sha.Length == 66);
        }

        [Fact]
        public void DpapiProtectsForThisMachine()
        {
            var manager = new CryptoManager();
            // These overloads take no key, yet the protected text still decrypts in the same
            // process.
            var protectedText = manager.Encrypt("machine secret");
            Assert.NotEqual("machine secret", protectedText);
            Assert.Equal("machine secret", manager.Decrypt(protectedText));
        }

        [Fact]
        public void TaskletContentSurvivesCompressAndAesAndHashesMatchKnownValues()
        {
            // Fifty copies of one element give 1400 highly repetitive ASCII bytes, which makes the
            // ratio check below meaningful.
            var content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("<Tasklet Name='Copy files'/>", 50)));

            var packed = content.Compress().EncryptAes();
            Assert.Equal(content, packed.DecryptAes().Uncompress());
            // Packing the same bytes twice gives different output, so packed data cannot be
            // compared byte for byte; comparisons must go through decryption.
            Assert.NotEqual(packed, content.Compress().EncryptAes());
            // Worked numbers: 1400 input bytes must compress to fewer than 280.
            Assert.True(content.Compress().Length < content.Length / 5);
            // The first compressed byte is pinned, so a change in the compressed format is caught.
            Assert.Equal(0x78, content.Compress()[0]);
            Assert.Equal("Übung", "Übung".CompressText().UncompressText());
            Assert.Equal("Übung", "Übung".EncryptAes().DecryptAesToString());
            // An arbitrary three-byte input makes decryption throw instead of returning data.
            Assert.ThrowsAny<Exception>(() => new byte[] { 1, 2, 3 }.DecryptAes());

            var abc = Encoding.ASCII.GetBytes("abc");
            // Expected digests are uppercase hex with no separators, the form these hash methods
            // return.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", abc.GetMD5HashValue());
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", abc.GetSHA1HashValue());
            Assert.StartsWith("BA7816BF8F01CFEA", abc.GetSHA256HashValue());
            // CRC32 of the nine ASCII digits; ComputeHash returns the value high byte first,
            // matching CRCValue.
            using (var crc = new CRC32())
            {
                Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, crc.ComputeHash(Encoding.ASCII.GetBytes("123456789")));
                Assert.Equal(0xCBF43926u, crc.CRCValue);
            }
            // Password-based string overloads: a wrong password makes decryption throw instead of
            // returning garbled text.
            Assert.Equal("secret text", "secret text".Encrypt("password").Decrypt("password"));
            Assert.ThrowsAny<Exception>(() => "secret text".Encrypt("password").Decrypt("another"));

            // a stored block read from a stream that gives one byte a call
            var output = new System.IO.MemoryStream();
            // The wrapper caps every read at one byte, so the inflater has to keep reading across
            // short reads instead of expecting a full buffer.
            Inflater.Decompress(new ByteAtATimeStream(new byte[] { 0x09, 0xA1, 0x2D, (byte)'h', (byte)'e', (byte)'l', (byte)'l', (byte)'o' }), output);
            Assert.Equal("hello", Encoding.ASCII.GetString(output.ToArray()));
        }

        private sealed class ByteAtATimeStream : System.IO.MemoryStream
        {
            public ByteAtATimeStream(byte[] data) : base(data) { }
            /// <summary>
            /// Passes at most one byte to MemoryStream.Read, keeping its position handling.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
        }
    }
}
