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

        public OldCryptoKeys(Int64 cryptKeyEx, bool salt, bool convertToAnsi)
        {
            this.Salt = salt;
            this.CryptExKey = cryptKeyEx;
            this.ShortEncryption = false;
            this.MyCryptoAlgorithmType = ELROVAN.AutomationManager.Enums.CryptoType.Wisdom;
            this.ConvertToAnsi = convertToAnsi;
            this.CryptoType = CryptoManager.LegacyCryptoTypes.ExOnly;
        }

        public OldCryptoKeys(string cryptKey, bool shortEncryption)
        {
            this.CryptKey = cryptKey;
            this.ShortEncryption = shortEncryption;
            this.MyCryptoAlgorithmType = ELROVAN.AutomationManager.Enums.CryptoType.Wisdom;
            this.CryptoType = CryptoManager.LegacyCryptoTypes.NormalOnly;
        }
    }
}
