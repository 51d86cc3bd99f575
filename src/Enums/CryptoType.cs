namespace ELROVAN.AutomationManager.Enums
{
    public enum CryptoType
    {
        Unknown = -1,
        Wisdom = 0,
        Aes256 = 1,
        MaxCrypto = 2,
    }
}
