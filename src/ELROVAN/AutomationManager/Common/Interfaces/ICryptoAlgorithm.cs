/*
 * Contract to encrypt a SecureString into a string and decrypt a string or byte array back; each
 * call returns a Result.
 */
namespace ELROVAN.AutomationManager.Common.Interfaces
{
    public interface ICryptoAlgorithm
    {
        GalvoMex.Result DoEncrypt(System.Security.SecureString stringToEncrypt, out string encrypted);

        GalvoMex.Result DoDecrypt(string stringToDecrypt, out System.Security.SecureString decrypted);

        GalvoMex.Result DoDecrypt(byte[] bytesToDecrypt, out System.Security.SecureString decrypted);
    }
}
