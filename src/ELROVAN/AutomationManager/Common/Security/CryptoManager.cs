using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Common.Interfaces;
using GalvoMex;
using GalvoMex.Obsolete;
using GalvoMex.Security;
using GalvoMex.TS;

namespace ELROVAN.AutomationManager.Common.Security
{
	public partial class CryptoManager
	{
		private readonly string _privateEntropy = "<private-entropy>";

		public enum LegacyCryptoTypes
		{
			NormalOnly = 0,
			ExOnly = 1,
			NormalAndEx = 2,
		}

		/// <summary>
		/// Determines the CryptoManager.CryptoType that produced the specified string
		/// </summary>
		/// <param name="encryptedData">The string to check</param>
		/// <param name="usedCryptoType">The WU.AutomationManager.Common.Security.CryptoManager.CryptoType the WU.AutomationManager.Common.Security.CryptoManager used to create the string. CryptoManager.CryptoType.Unknown if the information cannot be retrieved</param>
		/// <returns>GalvoMex.FailedResult if the cryptotype could not be retrieved</returns>
		public Result GetCryptoTypeFromEncryptedString(string encryptedData, out CryptoType usedCryptoType)
		{
			return GetCryptoTypeFromEncryptedBytes(encryptedData.GetBytesEncodingAgnostic(), out usedCryptoType);
		}

		/// <summary>
		/// Determines the CryptoManager.CryptoType that produced the specified string
		/// </summary>
		/// <param name="rawEncryptedData">The string to check</param>
		/// <param name="usedCryptoType">The WU.AutomationManager.Common.Security.CryptoManager.CryptoType the WU.AutomationManager.Common.Security.CryptoManager used to create the string. CryptoManager.CryptoType.Unknown if the information cannot be retrieved</param>
		/// <returns>GalvoMex.FailedResult if the cryptotype could not be retrieved</returns>
		public Result GetCryptoTypeFromEncryptedBytes(byte[] rawEncryptedData, out CryptoType usedCryptoType)
		{
			usedCryptoType = CryptoType.Unknown;
			if (rawEncryptedData == null)
			{
				return new FailedResult(StringResources.CryptoManager_standardEncryptedString_empty);
			}

			var headerinfo = new Encrypto.Header();
			if (headerinfo.LoadFromEncryptedValue(rawEncryptedData))
			{
				usedCryptoType = headerinfo.EncryptionMethod;
				return Result.OKResult;
			}
			return new FailedResult(StringResources.CryptoManager_couldNotCreateHeader);
		}

		/// <summary>
		/// Decrypts the given encrypted string by using the provided cryptokeys. These keys must be specified in a way that the current CryptoType is used for decryption. 
		/// </summary>
		/// <param name="stringToDecrypt">The string to decrypt</param>
		/// <param name="cryptoKeys">The keys used for decryption</param>
		/// <param name="decryptedString">Returns string decrypted string</param>
		/// <returns>string if further error information is not regarded important</returns>
		public Result Decrypt(string stringToDecrypt, object[] cryptoKeys, out SecureString decryptedString)
		{
			return Decrypt(stringToDecrypt.GetBytesEncodingAgnostic(), cryptoKeys, out decryptedString);
		}

		/// <summary>
		/// Decrypts the given encrypted string by using the provided cryptokeys. These keys must be specified in a way that the current CryptoType is used for decryption. 
		/// </summary>
		/// <param name="rawEncryptedData">The data to decrypt</param>
		/// <param name="cryptoKeys">The keys used for decryption</param>
		/// <param name="decryptedString">Returns string decrypted string</param>
		/// <returns>string if further error information is not regarded important</returns>
		private Result Decrypt(byte[] rawEncryptedData, object[] cryptoKeys, out SecureString decryptedString)
		{
			Result result = new FailedResult(StringResources.CryptoManager_couldNotCreateHeader);
			ICryptoAlgorithm algorithm = null;

			decryptedString = null;
			if (rawEncryptedData == null)
			{
				return new FailedResult(StringResources.cryptoManNullStr);
			}

			var headerinfo = new Encrypto.Header();
			if (headerinfo.LoadFromEncryptedValue(rawEncryptedData))
			{
				result = FindCryptoAlgorithmForType(headerinfo.EncryptionMethod, cryptoKeys, out algorithm);
				if (result.IsOk)
				{
					if (headerinfo.Size > 0)
					{
						byte[] rawRealData;
						result = headerinfo.RemoveHeader(rawEncryptedData, out rawRealData);
						if (result.IsOk)
						{
							result = algorithm.DoDecrypt(rawRealData, out decryptedString);
						}
					}
					else
					{
						result = algorithm.DoDecrypt(rawEncryptedData, out decryptedString);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Selects the appropriate cryptoAlgorithm for the specified type
		/// </summary>
		/// <param name="crypto">The crypto alogrithm type. Must be an item of CyptoManager.CryptoAlgorithm</param>
		/// <param name="algorithm">Receives the cryptoalgorithm instance, or null on error</param>
		/// <returns>FailedResult on error</returns>
		private Result FindCryptoAlgorithmForType(CryptoType cryptoAlgorithmType, object[] cryptoKeys, out ICryptoAlgorithm algorithm)
		{
			Result result = null;
			algorithm = null;

			switch (cryptoAlgorithmType)
			{
				case CryptoType.OldCryptoNormal:
					OldCryptoKeys oldcryptoKey = cryptoKeys.OfType<OldCryptoKeys>().FirstOrDefault();

					if (oldcryptoKey != null)
					{
						algorithm = new OldCrypto(oldcryptoKey);
						result = Result.OKResult;
					}
					break;
				case CryptoType.OldCryptoEx:
				case CryptoType.Aes256:
					Aes256Key aes256Key = cryptoKeys.OfType<Aes256Key>().FirstOrDefault();

					if (aes256Key != null)
					{
						algorithm = new Aes256Algorithm(aes256Key);
						result = Result.OKResult;
					}
					break;
				default:
					result = new FailedResult(StringResources.CryptoManager_FindAlgorithm_unknownType);
					break;
			}

			if (result == null)
			{
				result = new FailedResult(StringResources.CryptoManager_FindAlgorithm_couldNotFind);
			}

			return result;

		}

		/// <summary>
		/// Encrypts the given string by using the CryptoKey provided. 
		/// </summary>
		/// <param name="stringToEncrypt">The string to encrypt</param>
		/// <param name="cryptoKey">The key used for encryption</param>
		/// <param name="encrypted">Returns the encrypted string</param>
		/// <returns>FailedResult on error</returns>
		public Result Encrypt(SecureString stringToEncrypt, CryptoKeyBase cryptoKey, out string encrypted)
		{
			encrypted = null;
			Result result = CreateAlgorithmForType(cryptoKey, out ICryptoAlgorithm algorithm);
			if (result.IsOk)
			{
				result = algorithm.DoEncrypt(stringToEncrypt, out encrypted);
				if (result.IsOk)
				{
					if (cryptoKey.MyCryptoAlgorithmType > CryptoType.OldCryptoNormal)
					{
						var headerinfo = new Encrypto.Header();
						headerinfo.EncryptionMethod = cryptoKey.MyCryptoAlgorithmType;
						encrypted = headerinfo.AddHeader(encrypted);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Calculate the 'hash' that is exchanged between communication partners to make it secure. 
		/// The 'hash' is calculated by encrypting the specified data and waiting until the encryption ends. Since the encryption algorithm is not deterministic this method will always return a different hash. 
		/// </summary>
		/// <param name="communicationGuid">The guid to use for hash value calculation.</param>
		/// <param name="crypto">The crypto algorithm to use for hash value calculation</param>
		/// <returns>The hash to send to the communication partner</returns>
		public string CalcCommunicationValidation(Guid communicationGuid, CryptoType crypto)
		{
			string result = null;

			switch(crypto)
			{
				case CryptoType.OldCryptoNormal:
					result = communicationGuid.ToELROVANString().Encrypt(StringResources.AgentChannel_complexpassw);
					break;
				case CryptoType.Aes256:
					result = communicationGuid.ToELROVANString();
					break;
			}
			return result;
		}

		public string Encrypt(string clearText) => ProtectedData.Protect(clearText.GetBytesEncodingAgnostic(), _privateEntropy.GetBytesEncodingAgnostic(), DataProtectionScope.LocalMachine).GetStringEncodingAgnostic();
		public string Decrypt(string cypherText) => ProtectedData.Unprotect(cypherText.GetBytesEncodingAgnostic(), _privateEntropy.GetBytesEncodingAgnostic(), DataProtectionScope.LocalMachine).GetStringEncodingAgnostic();
		public byte[] Encrypt(byte[] clearBytes) => ProtectedData.Protect(clearBytes, _privateEntropy.GetBytesEncodingAgnostic(), DataProtectionScope.LocalMachine);
		public byte[] Decrypt(byte[] cypherBytes) => ProtectedData.Unprotect(cypherBytes, _privateEntropy.GetBytesEncodingAgnostic(), DataProtectionScope.LocalMachine);

		/// <summary>
		/// Hash or encrypt a password
		/// </summary>
		public bool HashOrLegacyEncrypt(SecureString password, out string hashedOrEncrypted, int iterations = 0, CryptoKeyBase legacyKey = null)
		{
			return Singleton<EncryptionKeyProvider>.Instance.CryptoType > CryptoType.OldCryptoNormal
				       ? ELROVANHash.Hash(password.ToNormalString(), out hashedOrEncrypted, iterations)
				       : (bool)new CryptoManager().Encrypt(password, legacyKey, out hashedOrEncrypted);
		}

		/// <summary>
		/// Used for traceing to debug once the CryptoType is known.
		/// </summary>
		/// <param name="plainText">Password or decrypted text. Only a mask of it is written.</param>
		/// <param name="extraInfo">Optional string</param>
		public static void TraceEncryption(String operation, CryptoType level, string plainText, String extraInfo = "")
		{
			if (RegistryOperations.GetDWord(Microsoft.Win32.RegistryHive.LocalMachine,
					Microsoft.Win32.RegistryView.Registry64,
					StringResources.Agent_RegistrySubkeyName,
					StringResources.AgentConfig_LicensingDebugEnabled) != 1)
			{
				return; // DEBUG OFF
			}
			using (Process process = Process.GetCurrentProcess())
			{
				string maskedText = string.IsNullOrEmpty(plainText) ? plainText : "***";
				string s = string.Format("{0} {1} {2} Operation:{3} Level:{4} Text:{5}{6}{7}" +
					              "",
					DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"), process.ProcessName, process.Id,
					operation, (int)level, maskedText, extraInfo, Environment.StackTrace.Replace("\r\n   ", "\r\n"));
				string diagnosticsLogFolder = RegistryOperations.GetString(Microsoft.Win32.RegistryHive.LocalMachine,
					Microsoft.Win32.RegistryView.Registry64, StringResources.Agent_RegistrySubkeyName,
					StringResources.AgentConfig_AdminConsoleTS_Logfolder);
				string path;
				if (Directory.Exists(diagnosticsLogFolder))
				{
					path = Path.Combine(diagnosticsLogFolder, StringResources.File_EncryptTraceFileName);
				}
				else
				{
					path = StringResources.File_EncryptTraceFileName;
				}

				try
				{
					File.AppendAllText(path, s);
				}
				catch (UnauthorizedAccessException)
				{
					// ignored, may not have access rights for the destination file
				}
			}
		}
	}
}
