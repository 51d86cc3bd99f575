using System.Linq;
using System.Security;
using ELROVAN.AutomationManager.Common.Interfaces;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.Security
{
	public partial class CryptoManager
	{
		/// <summary>
		/// Encrypts the given string with the key of the crypto type currently in use (<see cref="EncryptionKeyProvider.CryptoType"/>);
		/// when none of the keys is of that type the first key is used.
		/// </summary>
		/// <param name="stringToEncrypt">The string to encrypt</param>
		/// <param name="cryptoKeys">The candidate keys</param>
		/// <param name="encrypted">Returns the encrypted string</param>
		/// <returns>FailedResult on error</returns>
		public Result Encrypt(SecureString stringToEncrypt, CryptoKeyBase[] cryptoKeys, out string encrypted)
		{
			encrypted = null;
			var activeCryptoType = Singleton<EncryptionKeyProvider>.Instance.CryptoType;
			var cryptoKey = cryptoKeys == null ? null :
				cryptoKeys.FirstOrDefault(key => key != null && key.MyCryptoAlgorithmType == activeCryptoType) ?? cryptoKeys.FirstOrDefault(key => key != null);

			if (cryptoKey == null)
			{
				return new FailedResult(StringResources.CryptoManager_FindAlgorithm_couldNotFind);
			}

			return Encrypt(stringToEncrypt, cryptoKey, out encrypted);
		}

		/// <summary>
		/// Creates the crypto algorithm that belongs to the kind of key.
		/// </summary>
		private static Result CreateAlgorithmForType(CryptoKeyBase cryptoKey, out ICryptoAlgorithm algorithm)
		{
			algorithm = null;

			var oldCryptoKeys = cryptoKey as OldCryptoKeys;
			if (oldCryptoKeys != null)
			{
				algorithm = new OldCrypto(oldCryptoKeys);
				return Result.OKResult;
			}

			var aes256Key = cryptoKey as Aes256Key;
			if (aes256Key != null)
			{
				algorithm = new Aes256Algorithm(aes256Key);
				return Result.OKResult;
			}

			return new FailedResult(cryptoKey == null ? StringResources.CryptoManager_FindAlgorithm_couldNotFind : StringResources.CryptoManager_FindAlgorithm_unknownType);
		}
	}
}
