namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Base class for cryptokeys
    /// </summary>
    public class CryptoKeyBase
    {
        public Enums.CryptoType MyCryptoAlgorithmType { get; set; }
    }
}
