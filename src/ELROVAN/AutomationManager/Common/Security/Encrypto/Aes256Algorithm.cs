/*
 * Wraps an Aes256Key whose key bytes are read once in the constructor and then reused by every
 * encrypt and decrypt call, which hand them to DoEncryptAes256 or AesCrypto.Decrypt. Both
 * DoDecrypt overloads reject a null key up front, and the string overload turns its input into
 * bytes and joins the byte path, so all decryption ends in one method that reports its outcome
 * through CryptoManager.TraceEncryption. Two static helpers compute SHA-256 hashes, one from a
 * Guid and one from a string. CryptoManager picks this class for both the Aes256 and OldCryptoEx
 * header types.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using ELROVAN.AutomationManager.Common.Interfaces;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.Obsolete;
using GalvoMex.Performance;
using GalvoMex.Security;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
	/// <summary>
	/// Decrypts/Encrypts a string WITH HEADER using the specified cryptokey
	/// </summary>
	public partial class Aes256Algorithm : CryptoBase, ICryptoAlgorithm
	{
		private readonly Aes256Key _aes256Key;
		private readonly byte[] _cryptoKeyBytes;

		public Aes256Algorithm(Aes256Key aes256Key)
		{
			_aes256Key = aes256Key ;
			// The key bytes are fetched once here and reused for the object's lifetime, so later
			// changes to the key object do not reach this instance.
			aes256Key.GetKeyBytes(out _cryptoKeyBytes);
		}

		/// <summary>
		/// Hashes the Guid's 16 bytes with SHA-256 to get 32 key bytes; on any exception keyBytes
		/// stays null and the exception is wrapped in a FailedResult.
		/// </summary>
		public static Result ComputeHash(Guid keyGuid, out byte[] keyBytes)
		{
			keyBytes = null;
			Result result;
			try
			{
				byte[] guidBytes = keyGuid.ToByteArray();
				using (var sha256CryptoServiceProvider = new SHA256CryptoServiceProvider())
				{
					keyBytes = sha256CryptoServiceProvider.ComputeHash(guidBytes);
				}
				result = Result.OKResult;
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
			}

			return result;
		}

		/// <summary>
		/// Computes a secure hash from a string. AES is not suitable for this since it is not 1:1
		/// </summary>
		/// <param name="inputStr"></param>
		/// <param name="hash"> first hash byte is always 01, rest of 32 bytes as provided by 256 hash algorithm (in technical byte-wise representation)</param>
		/// <returns></returns>
		public static Result ComputeHashFromString(string inputStr, out string hash)
		{
			Result result = null;
			hash = string.Empty;
			try
			{
				var encodedString = Encoding.Unicode.GetBytes(inputStr);
				byte[] hashBytes;
				using (var sha256CryptoServiceProvider = new SHA256CryptoServiceProvider())
				{
					hashBytes = sha256CryptoServiceProvider.ComputeHash(encodedString);
				}

				// The 32 hash bytes plus one leading algorithm byte make 33 bytes;
				// BitConverter.ToString renders each byte as two hex digits, and dashchar
				// occurrences are removed afterwards.
				var hashBytesWithHeader = new byte[hashBytes.Length + 1];
				hashBytesWithHeader[0] = Convert.ToByte(1); // The 1st byte tells the algo used which is "01" for the one used above

				System.Buffer.BlockCopy(hashBytes, 0, hashBytesWithHeader, 1, hashBytes.Length);
				hash = BitConverter.ToString(hashBytesWithHeader).Replace(Singleton<InternalClientStrings>.Instance .dashchar, string.Empty);

				result = Result.OKResult; 
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
			}

			return result;
		}

		public Result DoEncrypt(SecureString stringToEncrypt, out string encrypted)
		{
			Result result = new FailedResult(""); // result gets overwritten anyways 

			result = DoEncryptAes256(stringToEncrypt, _cryptoKeyBytes, out encrypted);

			return result;
		}

		public Result DoDecrypt(string stringToDecrypt, out SecureString decrypted)
		{
			SecureString result = null;

			decrypted = result;
			if (_aes256Key == null)
			{
				return new FailedResult(StringResources.CryptoManager_DoDecrypt_aes256key_null);
			}

			return DoDecryptAes256(stringToDecrypt, _cryptoKeyBytes, out decrypted);
		}

		public Result DoDecrypt(byte[] bytesToDecrypt, out SecureString decrypted)
		{
			SecureString result = null;
			decrypted = result;
			if (_aes256Key == null)
			{
				return new FailedResult(StringResources.CryptoManager_DoDecrypt_aes256key_null);
			}

			return DoDecryptAes256(bytesToDecrypt, _cryptoKeyBytes, out decrypted);
		}

		private Result DoDecryptAes256(byte[] bytesToDecrypt, byte[] keyBytes, out SecureString decryptedVal)
		{
			Result result = null;

			decryptedVal = new System.Security.SecureString();

			try
			{
				string decryptedStr = string.Empty;

				// Empty input skips AesCrypto entirely and returns OK with the empty SecureString
				// created above.
				if (bytesToDecrypt.Length != 0)
				{
					decryptedStr = AesCrypto.Decrypt(keyBytes, bytesToDecrypt).GetStringEncodingAgnostic();
				}

				// An empty decrypted string also leaves the empty SecureString in place rather
				// than converting it.
				if (!(string.IsNullOrEmpty(decryptedStr)))
				{
					decryptedVal = decryptedStr.ToSecureString();
				}

				result = Result.OKResult;
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
			}

			// The trace runs on both success and failure; after an exception it receives the empty
			// SecureString.
			CryptoManager.TraceEncryption("DoDecryptAes256", CryptoType.Aes256, decryptedVal.ToNormalString());
			return result;
		}

		private Result DoDecryptAes256(string stringToDecrypt, byte[] keyBytes, out SecureString decryptedVal)
		{
			var result = new FailedResult(""); // result is overwritten wihin the next stepsanyways
			var bytesToDecrypt = stringToDecrypt.GetBytesEncodingAgnostic();
			return DoDecryptAes256(bytesToDecrypt, keyBytes, out decryptedVal);
		}
	}
}
