using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    public interface IEncryptionKeyProvider
    {
        // Agent database support. CryptoKey is used for AgentFull.
        int CryptoKey { get; }
        // Legacy patch level >= 318 support.  CryptoKey is used in AgentPoSh or with legacy databases.
        long LegacyExKey { get; }
        string LegacyKey { get; }

        byte[] BinaryCryptoKey { get; set; }
        CryptoType CryptoType { get; set; }
    }
}
