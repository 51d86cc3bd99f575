/*
 * Builds a self-signed X.509 certificate by hand as DER bytes. Its RSA key is persisted in a named
 * key container and the certificate is added to the user's personal store, so code that looks
 * certificates up by thumbprint finds it with its private key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AddOnImporter.Tests.Tools
{
    /// <summary>
    /// A throwaway self-signed certificate for tasklet signing only, with its private key, in the current user's
    /// personal store of this test run (Mono keeps the key under the container named after the certificate's hash).
    /// Disposing removes certificate and key.
    /// </summary>
    internal sealed class TestCertificate : IDisposable
    {
        /// <summary>
        /// `_key` is kept so `Dispose` can delete the persisted key container.
        /// </summary>
        private readonly RSACryptoServiceProvider _key;

        public X509Certificate2 Certificate { get; }

        public TestCertificate(string commonName)
        {
            // The generated 1024-bit key only supplies the parameters; it is imported into the
            // persisted provider below.
            using (var generated = new RSACryptoServiceProvider(1024))
            {
                RSAParameters key = generated.ExportParameters(true);
                // The name is a SEQUENCE holding a SET holding a SEQUENCE of the attribute OID and
                // a UTF8String (tag 0x0C) with the common name. It is used as both issuer and
                // subject, which makes the certificate self-signed.
                byte[] name = Der(0x30, Der(0x31, Der(0x30, Oid("2.5.4.3"), Der(0x0C, Encoding.UTF8.GetBytes(commonName)))));
                byte[] algorithm = Der(0x30, Oid("1.2.840.113549.1.1.5"), new byte[] { 5, 0 });
                // The certificate is valid from one day before to one day after creation, which
                // leaves room for clock differences.
                byte[] validity = Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddDays(1)));
                // The public key goes in a BIT STRING (tag 3) whose first byte 0 states that no
                // bits are unused, wrapping a SEQUENCE of modulus and exponent.
                byte[] publicKey = Der(0x30, Der(0x30, Oid("1.2.840.113549.1.1.1"), new byte[] { 5, 0 }), Der(3, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))));
                // The serial number is a fresh GUID's 16 bytes encoded as an INTEGER.
                byte[] toBeSigned = Der(0x30, Integer(Guid.NewGuid().ToByteArray()), algorithm, name, validity, name, publicKey);

                // The key container is named after the SHA-1 hash of the to-be-signed bytes as 40
                // hex digits without hyphens.
                string container = BitConverter.ToString(new SHA1Managed().ComputeHash(toBeSigned)).Replace("-", string.Empty);
                _key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container }) { PersistKeyInCsp = true };
                _key.ImportParameters(key);
                // The certificate is a SEQUENCE of the to-be-signed part, the algorithm and the
                // SHA-1 RSA signature as a BIT STRING.
                Certificate = new X509Certificate2(Der(0x30, toBeSigned, algorithm, Der(3, new byte[] { 0 }, _key.SignData(toBeSigned, new SHA1CryptoServiceProvider()))));
            }
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(Certificate);
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(Certificate);
            }
            // With `PersistKeyInCsp` false, `Clear` deletes the key container instead of leaving
            // the key behind.
            _key.PersistKeyInCsp = false;
            _key.Clear();
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            // The DER length is in short form below 0x80, otherwise 0x81 or 0x82 followed by one
            // or two length bytes. For example, a body of 200 bytes gets 81 C8 and one of 300
            // bytes gets 82 01 2C.
            byte[] length = body.Length < 0x80 ? new[] { (byte)body.Length }
                : body.Length < 0x100 ? new[] { (byte)0x81, (byte)body.Length }
                : new[] { (byte)0x82, (byte)(body.Length >> 8), (byte)body.Length };
            return new[] { tag }.Concat(length).Concat(body).ToArray();
        }

        private static byte[] Integer(byte[] value)
        {
            // Leading zero bytes are dropped; a 0 byte is then prepended when the top bit is set,
            // so the INTEGER reads as positive. For example, a modulus starting C3 becomes 00 C3.
            value = value.SkipWhile(b => b == 0).ToArray();
            return Der(2, value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value);
        }

        /// <summary>
        /// `EncodeOID` returns a complete OID element, so its tag and length bytes are skipped and
        /// the content is wrapped again with tag 6.
        /// </summary>
        private static byte[] Oid(string oid) => Der(6, CryptoConfig.EncodeOID(oid).Skip(2).ToArray());

        /// <summary>
        /// UTCTime (tag 0x17) uses a two-digit year and the trailing "Z" for UTC.
        /// </summary>
        private static byte[] Time(DateTime utc) => Der(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss") + "Z"));
    }
}
