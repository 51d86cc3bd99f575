#region Imports

using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

using ELROVAN.AutomationManager.Common.Security.Encrypto;
using GalvoMex;
using GalvoMex.Security;

#endregion

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    public class RemoteCryptoMethods
    {
        #region Remote Crypto

        // used for handling of encrypted passwords for RemoteOS connections

        /// <summary>
        /// Decrypts an encoded string using the given bytes as a shared secret.
        /// </summary>
        /// <param name="sharedSecret">The shared encryption key.</param>
        /// <param name="encodedData">AES256 encrypted string, optionally preceded by a user prefix.</param>
        /// <param name="base64Encoded">True when encodedData is Base64 encoded; otherwise it is read into a byte[] using ASCII encoding.</param>
        /// <param name="decryptedPassword">Decrypted password</param>
        /// <returns>Result indicating the success of the operation.</returns>
        public static Result DecryptROAString(byte[] sharedSecret, string encodedData, bool base64Encoded, out SecureString decryptedPassword)
        {
            Result result = null;
            byte[] decryptedData;

            decryptedPassword = new SecureString();

            const string sessionMainUserPrefix = "user;";
            if (encodedData.StartsWith(sessionMainUserPrefix))
            {
                encodedData = encodedData.Substring(sessionMainUserPrefix.Length);
            }

            byte[] encodedBytes = base64Encoded ? Convert.FromBase64String(encodedData) : Encoding.ASCII.GetBytes(encodedData);

            try
            {
                using (var sha256 = new SHA256CryptoServiceProvider())
                {
                    // Force key length 32 bytes
                    sharedSecret = sha256.ComputeHash(sharedSecret);
                }

                Array.Reverse(sharedSecret);

                decryptedData = AesCrypto.Decrypt(sharedSecret, encodedBytes);
                decryptedPassword = decryptedData.GetStringEncodingAgnostic().ToSecureString();

                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        #endregion
    }
}
