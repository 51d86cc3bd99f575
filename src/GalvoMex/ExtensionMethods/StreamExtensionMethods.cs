using System;
using System.IO;
using System.Security.Cryptography;
using GalvoMex.ExceptionHandling;

namespace GalvoMex.ExtensionMethods
{
	public static class StreamExtensionMethods
	{
		/// <summary>
		/// Gets the SHA 1 hash value for the given stream, returned as a hexadecimal number coded as a string without dashes.
		/// </summary>
		/// <param name="input">The stream out of which to extract the hash.</param>
		/// <returns>a SHA1 hash string</returns>
		public static string GetSHA1HashValue(this Stream input)
		{
			string result = null;

			if (input != null)
			{
				try
				{
					byte[] hashResult;

					#pragma warning disable CP0003
					#pragma warning disable 1591
					#pragma warning disable CA1416
					using (SHA1CryptoServiceProvider hashAlgorithm = new SHA1CryptoServiceProvider())
					    hashResult = hashAlgorithm.ComputeHash(input);
					#pragma warning restore CA1416
					#pragma warning restore 1591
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
	}
}
