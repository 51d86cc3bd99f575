/*
 * Encryption schemes; OldCryptoNormal and Legacy alias Wisdom at zero, so the three compare equal.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum CryptoType
    {
        Unknown = -1,
        Wisdom = 0,
        Aes256 = 1,
        MaxCrypto = 2,
        OldCryptoEx = 3,
        DBUSER = 4,
        CCOEncrypted = 5,
        OldCryptoNormal = Wisdom,
        Legacy = Wisdom,
    }
}
