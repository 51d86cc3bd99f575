namespace ELROVAN.AutomationManager.Common.Security
{
	/// <summary>
	/// Messages and fixed names of the security classes.
	/// </summary>
	internal static class StringResources
	{
		public const string CryptoManager_standardEncryptedString_empty = "The encrypted data is empty.";
		public const string CryptoManager_couldNotCreateHeader = "The encryption header could not be read from the encrypted data.";
		public const string cryptoManNullStr = "The string to decrypt is null.";
		public const string CryptoManager_FindAlgorithm_unknownType = "Unknown crypto type.";
		public const string CryptoManager_FindAlgorithm_couldNotFind = "No crypto key was given for the crypto type.";
		public const string CryptoManager_DoDecrypt_aes256key_null = "The AES-256 key is null.";

		/// <summary>
		/// Password of the agent channel validation value (legacy crypto). The product's value cannot be recovered: chosen for this build.
		/// </summary>
		public const string AgentChannel_complexpassw = "ELROVAN-AgentChannel-Validation";

		public const string Agent_RegistrySubkeyName = @"SOFTWARE\ELROVAN\AutomationManager\Agent";
		public const string AgentConfig_LicensingDebugEnabled = "LicensingDebugEnabled";
		public const string AgentConfig_AdminConsoleTS_Logfolder = "AdminConsoleTSLogFolder";
		public const string File_EncryptTraceFileName = "EncryptTrace.log";
	}
}
