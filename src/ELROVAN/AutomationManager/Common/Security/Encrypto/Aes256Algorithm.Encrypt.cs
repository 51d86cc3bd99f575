using System;
using System.Security;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.Security;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
	public partial class Aes256Algorithm
	{
		/// <summary>
		/// Encrypts the string (UTF-16) with AES-256; the cipher bytes are returned as a string of the same bytes (see GetStringEncodingAgnostic).
		/// </summary>
		private static Result DoEncryptAes256(SecureString stringToEncrypt, byte[] keyBytes, out string encrypted)
		{
			Result result;
			encrypted = string.Empty;
			var plainText = stringToEncrypt == null ? string.Empty : stringToEncrypt.ToNormalString();

			try
			{
				if (keyBytes == null)
				{
					return new FailedResult(StringResources.CryptoManager_DoDecrypt_aes256key_null);
				}

				encrypted = AesCrypto.Encrypt(keyBytes, plainText.GetBytesEncodingAgnostic()).GetStringEncodingAgnostic();
				result = Result.OKResult;
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
			}

			CryptoManager.TraceEncryption("DoEncryptAes256", CryptoType.Aes256, plainText);
			return result;
		}
	}
}
