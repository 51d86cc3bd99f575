using System;
using System.Text;
using GalvoMex.ExceptionHandling;
using GalvoMex.Security;
using GalvoMex.Security.BackwardsCompatibility;

namespace GalvoMex.ExtensionMethods
{
	public static class ByteExtensionMethods
	{
		/// <summary>
		/// Encrypt a byte[] with AES.
		/// </summary>
		/// <param name="original">The byte[] to encrypt.</param>
		/// <returns>the encrypted byte[]</returns>
		public static byte[] EncryptAes(this byte[] original)
		{
			using (var aesProvider = new AesCryptoProvider())
				return aesProvider.Encrypt(original);
		}

		/// <summary>
		/// Decrypt a byte[] with AES.
		/// </summary>
		/// <param name="original">The byte[] to decrypt.</param>
		/// <returns>the original byte[]</returns>
		public static byte[] DecryptAes(this byte[] original)
		{
			using (var aesProvider = new AesCryptoProvider())
				return aesProvider.Decrypt(original);
		}

		/// <summary>
		/// Decrypt a byte[] with AES and returns the data as a string.
		/// </summary>
		/// <param name="original">The byte[] to decrypt and translate.</param>
		/// <returns>The original string as decoded by <see cref="Encoding.Unicode"/>.</returns>
		public static string DecryptAesToString(this byte[] original)
		{
			return DecryptAesToString(original, Encoding.Unicode);
		}

		/// <summary>
		/// Decrypt a byte[] with AES and returns the data as a string.
		/// </summary>
		/// <param name="original">The byte[] to decrypt and translate.</param>
		/// <param name="encoding">The encoding to use to translate the decrypted <paramref name="original"/> to a string.</param>
		/// <returns>The original string as decoded by <paramref name="encoding"/>.</returns>
		public static string DecryptAesToString(this byte[] original, Encoding encoding)
		{
			byte[] decryptedData = DecryptAes(original);
			return encoding.GetString(decryptedData);
		}

		/// <summary>
		/// Calculates the SHA1 hash of a byte[]
		/// </summary>
		/// <param name="original">The original byte[] for which to compute the hash</param>
		/// <returns>The SHA1 hash of the byte[], returned as a hexadecimal number coded as a string without dashes</returns>
		public static string GetSHA1HashValue(this byte[] original)
		{
			string result = null;

			if (original != null)
			{
				try
				{
					byte[] hashResult;

#pragma warning disable CP0003
#pragma warning disable CA1416
					using (var hashAlgorithm = new System.Security.Cryptography.SHA1CryptoServiceProvider())
						hashResult = hashAlgorithm.ComputeHash(original);
					#pragma warning restore CA1416
					#pragma warning restore CP0003

					result = BitConverter.ToString(hashResult).Replace("-", string.Empty);
				}
				catch (Exception decryptionException)
				{
					ExceptionHandler.HandleException(decryptionException);
				}
			}

			return result;
		}

		/// <summary>
		/// Calculates the SHA256 hash of a byte[]
		/// </summary>
		/// <param name="original">The original byte[] for which to compute the hash</param>
		/// <returns>The SHA256 hash of the byte[], returned as a hexadecimal number coded as a string without dashes</returns>
		public static string GetSHA256HashValue(this byte[] original)
		{
			string result = null;

			if (original != null)
			{
				try
				{
					byte[] hashResult;

#pragma warning disable CP0003
#pragma warning disable CA1416
					using (var hashAlgorithm = new System.Security.Cryptography.SHA256CryptoServiceProvider())
						hashResult = hashAlgorithm.ComputeHash(original);
					#pragma warning restore CA1416
					#pragma warning restore CP0003
					result = BitConverter.ToString(hashResult).Replace("-", string.Empty);
				}
				catch (Exception decryptionException)
				{
					ExceptionHandler.HandleException(decryptionException);
				}
			}

			return result;
		}

		/// <summary>
		/// Calculates the MD5 hash of a byte[]
		/// </summary>
		/// <param name="original">The original byte[] for which to compute the hash</param>
		/// <returns>The MD5 hash of the byte[], returned as a hexadecimal number coded as a string without dashes</returns>
		/// <remarks>MD5 is used for specific, obfuscation purposes only, this algorithm is not cryptographically secure.</remarks>
		public static string GetMD5HashValue(this byte[] original)
		{
			string result = null;

			if (original != null)
			{
				try
				{
					byte[] hashResult;

					using (var hashAlgorithm = new RESMD5CryptoServiceProvider())
						hashResult = hashAlgorithm.ComputeHash(original);
					result = BitConverter.ToString(hashResult).Replace("-", string.Empty);
				}
				catch (Exception decryptionException)
				{
					ExceptionHandler.HandleException(decryptionException);
				}
			}

			return result;
		}
	}
}
