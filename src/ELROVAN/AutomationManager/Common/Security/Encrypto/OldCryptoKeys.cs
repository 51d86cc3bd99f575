/*
 * Key material for the legacy algorithm: CreateAlgorithmForType turns an OldCryptoKeys into an
 * OldCrypto, and every constructor tags the keys as CryptoType.Wisdom, the value
 * CryptoManager.Encrypt compares with the active crypto type when it picks a key. CryptoType
 * records which key parts the convenience constructors fill in: ExOnly sets only CryptExKey,
 * NormalOnly only CryptKey, NormalAndEx both.
 */
using System;
using System.Security;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    public class OldCryptoKeys : CryptoKeyBase
    {
        public readonly bool Salt;
        public readonly Int64 CryptExKey;
        public readonly string CryptKey;
        public readonly bool ConvertToAnsi;
        public readonly CryptoManager.LegacyCryptoTypes CryptoType;
        public readonly bool ShortEncryption;

        /// <summary>
        /// CryptKey stays null here, matching CryptoType ExOnly.
        /// </summary>
        public OldCryptoKeys(Int64 cryptKeyEx, bool salt, bool convertToAnsi)
        {
            this.Salt = salt;
            this.CryptExKey = cryptKeyEx;
            this.ShortEncryption = false;
            this.MyCryptoAlgorithmType = ELROVAN.AutomationManager.Enums.CryptoType.Wisdom;
            this.ConvertToAnsi = convertToAnsi;
            this.CryptoType = CryptoManager.LegacyCryptoTypes.ExOnly;
        }

        /// <summary>
        /// Keys for the extended algorithm only, salted. <paramref name="useMsCompatibility"/>: the text is taken as .NET (UTF-16) characters
        /// instead of being converted with the ANSI code page.
        /// </summary>
        public OldCryptoKeys(Int64 cryptKeyEx, bool useMsCompatibility)
            : this(cryptKeyEx, true, !useMsCompatibility)
        {
        }

        /// <summary>
        /// Keys for the extended algorithm followed by the normal one (see the ctor above for <paramref name="useMsCompatibility"/>).
        /// </summary>
        public OldCryptoKeys(Int64 cryptKeyEx, string cryptKey, bool useMsCompatibility, bool useBackwardSalt)
            : this(cryptKeyEx, cryptKey, useBackwardSalt, !useMsCompatibility, false, CryptoManager.LegacyCryptoTypes.NormalAndEx)
        {
        }

        /// <summary>
        /// The four-argument overload forwards here with shortEncryption false and NormalAndEx; a
        /// direct caller may pass any cryptoType, so CryptoType need not match which keys are
        /// non-null.
        /// </summary>
        public OldCryptoKeys(Int64 cryptKeyEx, string cryptKey, bool salt, bool convertToAnsi, bool shortEncryption, CryptoManager.LegacyCryptoTypes cryptoType)
        {
            this.Salt = salt;
            this.CryptExKey = cryptKeyEx;
            this.CryptKey = cryptKey;
            this.ConvertToAnsi = convertToAnsi;
            this.ShortEncryption = shortEncryption;
            this.MyCryptoAlgorithmType = ELROVAN.AutomationManager.Enums.CryptoType.Wisdom;
            this.CryptoType = cryptoType;
        }

        /// <summary>
        /// Normal-key-only keys: Salt and ConvertToAnsi stay false and CryptExKey stays 0.
        /// </summary>
        public OldCryptoKeys(string cryptKey, bool shortEncryption)
        {
            this.CryptKey = cryptKey;
            this.ShortEncryption = shortEncryption;
            this.MyCryptoAlgorithmType = ELROVAN.AutomationManager.Enums.CryptoType.Wisdom;
            this.CryptoType = CryptoManager.LegacyCryptoTypes.NormalOnly;
        }
    }
}
