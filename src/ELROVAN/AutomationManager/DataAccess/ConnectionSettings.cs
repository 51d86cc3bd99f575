/*
 * Holds database connection settings: server, database, user, SecureString password, database type
 * and protocol encryption. It moves them between memory, the registry and an installer command
 * line. The password is written only after encryption, and FromRegistry decrypts the stored
 * DBPasswordEx value. Each crypto step pairs an OldCryptoKeys key with an Aes256Key built from the
 * EncryptionKeyProvider singleton. FixEncryptedPassword rewrites the stored value when its crypto
 * type differs from the active one. Errors go to ExceptionHandler and surface as null, false or an
 * empty string rather than exceptions.
 */
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using System;
using System.Security;

namespace ELROVAN.AutomationManager.DataAccess
{
    [Serializable()]
    public class ConnectionSettings : LoggingConnectionSettings
    {
        #region variables

        private const string REG_KEY_DBSERVER = "DBServer";
        private const string REG_KEY_DBNAME = "DBName";
        private const string REG_KEY_DBUSER = "DBUser";
        private const string REG_KEY_DBPASSWORDEX = "DBPasswordEx";

        private const string REG_KEY_DBTYPE = "DBType";
        private const string REG_KEY_DBPROTOCOL_ENCRYPTION = "DBProtocolEncryption";

        private const string DEFAULT_DBTYPE = "MSSQL";

        static ConnectionSettings()
        {
            // Registers the diagnostics category for this class once, when the type is first used.
            ELROVANDiagnostics.AddCategoryAssociation(typeof(ConnectionSettings), "ELROVAN.ONE.Automation.SQL");
        }

        #endregion variables

        /// <summary>
        /// Copies another settings object through the main constructor, so UseWindowsAuthentication
        /// is recomputed from its user and password rather than copied.
        /// </summary>
        public ConnectionSettings(IConnectionSettings connectionSettings)
            : this(connectionSettings.Server,
                   connectionSettings.DatabaseName,
                   connectionSettings.UserName,
                   connectionSettings.Password,
                   connectionSettings.DatabaseType,
                   connectionSettings.ProtocolEncryption)
        { }


        public ConnectionSettings(string server,
                                  string databaseName,
                                  string userName,
                                  SecureString password,
                                  DbType databaseType,
                                  bool protocolEncryption)
        {
            Server = server;
            DatabaseName = databaseName;
            UserName = userName;
            Password = password;
            DatabaseType = databaseType;
            ProtocolEncryption = protocolEncryption;
            UseWindowsAuthentication = false;
            // Windows authentication is chosen only when the user name is exactly empty and the
            // password is null or has length 0: ("", null) gives true, but (null, null) gives
            // false.
            if (userName == string.Empty && (password == null || password.Length == 0))
            {
                UseWindowsAuthentication = true;
            }
        }

        #region Public methods

        public static ConnectionSettings FromRegistry(RegistryLocation registryLocation,
                                                      IEncryptionKeyProvider encryptionKeyProvider)
        {
            string dbserver = null, dbname = null, dbuser = null;
            byte[] encDbpassword = null;
            SecureString dbpassword;
            bool databaseProtocolEncryption;
            ConnectionSettings connSettings = null;
            try
            {
                // With a null location nothing is read and null is returned. The same happens when
                // any step throws, since the catch leaves connSettings null.
                if (registryLocation != null)
                {
                    dbserver = RegistryOperations.GetString(registryLocation, REG_KEY_DBSERVER);
                    dbname = RegistryOperations.GetString(registryLocation, REG_KEY_DBNAME);
                    dbuser = RegistryOperations.GetString(registryLocation, REG_KEY_DBUSER);

                    encDbpassword = RegistryOperations.GetBinary(registryLocation, REG_KEY_DBPASSWORDEX);
                    if (encDbpassword != null)
                    {
                        // Decryption is offered the provider's LegacyExKey and an AES key from the
                        // singleton's LocalGuidCryptoKey, not from the encryptionKeyProvider
                        // argument.
                        OldCryptoKeys lastKey = new OldCryptoKeys(encryptionKeyProvider.LegacyExKey,
                                                                  useMsCompatibility: true);
                        Aes256Key aes256Key = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.LocalGuidCryptoKey);
                        CryptoManager cm = new CryptoManager();
                        cm.Decrypt(encDbpassword.GetStringEncodingAgnostic(), new object[] { lastKey, aes256Key },
                                   out dbpassword);
                    }
                    else
                    {
                        dbpassword = null;
                    }

                    // Read the database type from the registry.
                    DbType dbType = (RegistryOperations.GetString(registryLocation,
                                                                  REG_KEY_DBTYPE, DEFAULT_DBTYPE))
                        .ToEnum(ignoreCase: true, enumDefault: DbType.MSSQL);

                    // The type read above defaults to "MSSQL" when missing, and to DbType.MSSQL
                    // when the text matches no member, case ignored. Only server, name, type and
                    // user are traced; the password is not.
                    ELROVANDiagnostics.TraceInfo("Database server: {0}", dbserver);
                    ELROVANDiagnostics.TraceInfo("Database name: {0}", dbname);
                    ELROVANDiagnostics.TraceInfo("Database type: {0}", dbType);
                    ELROVANDiagnostics.TraceInfo("Database user: {0}", dbuser);

                    // Any nonzero DWORD enables protocol encryption; a missing value reads as 0
                    // and so gives false.
                    databaseProtocolEncryption = RegistryOperations.GetDWord(registryLocation,
                                                                             REG_KEY_DBPROTOCOL_ENCRYPTION, 0) != 0;

                    connSettings = new ConnectionSettings(dbserver, dbname, dbuser, dbpassword, dbType,
                                                          databaseProtocolEncryption);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return connSettings;
        }



        public static void FixEncryptedPassword(RegistryLocation registryLocation,
                                                CryptoType activeCryptoType,
                                                IEncryptionKeyProvider encryptionKeyProvider)
        {
            // The crypto type is taken from the stored bytes; nothing is rewritten when it is
            // Unknown or already equals activeCryptoType.
            byte[] encDbpassword = RegistryOperations.GetBinary(registryLocation, REG_KEY_DBPASSWORDEX);
            new CryptoManager().GetCryptoTypeFromEncryptedBytes(encDbpassword, out CryptoType cryptoType);
            if (cryptoType != CryptoType.Unknown &&
                cryptoType != activeCryptoType)
            {
                if (new CryptoManager().Decrypt(encDbpassword.GetStringEncodingAgnostic(),
                                                                new CryptoKeyBase[] { new OldCryptoKeys(encryptionKeyProvider.LegacyExKey, useMsCompatibility: true), new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.LocalGuidCryptoKey) }, out SecureString securePassword))
                {
                    // The provider's type changes only between the two steps: decryption has
                    // already run under the previous setting when encryption starts under
                    // activeCryptoType.
                    encryptionKeyProvider.CryptoType = activeCryptoType;
                    string encryptedPassword;
                    if (new CryptoManager().Encrypt(securePassword,
                                                    new CryptoKeyBase[] { new OldCryptoKeys(encryptionKeyProvider.LegacyExKey, useMsCompatibility: true), new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.LocalGuidCryptoKey) }, out encryptedPassword))
                    {
                        // The value is written back only if encryption succeeded; a failed encrypt
                        // leaves the stored bytes as they were, though the provider's CryptoType
                        // has already changed.
                        RegistryOperations.SetBinary(registryLocation, REG_KEY_DBPASSWORDEX, encryptedPassword.GetBytesEncodingAgnostic(), createKey: false);
                    }
                }
            }
        }

        public override bool Equals(IConnectionSettings connectionSettings)
        {
            bool equal = false;
            try
            {
                // Password uses ==, which for SecureString compares references, so equal passwords
                // held in different instances make the settings unequal. UseWindowsAuthentication
                // is not compared, and any exception yields false.
                if (connectionSettings != null &&
                    Server == connectionSettings.Server &&
                    DatabaseName == connectionSettings.DatabaseName &&
                    UserName == connectionSettings.UserName &&
                    Password == connectionSettings.Password &&
                    ProtocolEncryption == connectionSettings.ProtocolEncryption &&
                    DatabaseType == connectionSettings.DatabaseType)
                {
                    equal = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return equal;
        }

        public string CreateCommandLineArguments()
        {
            string commandLineArgs = string.Empty;
            try
            {
                // The command-line password uses the MSI keys with backward salt instead of the
                // registry keys, plus the same singleton AES key.
                CryptoKeyBase oldKeys = new OldCryptoKeys(MsiHelper.MsiCryptoKeyCmdline, MsiHelper.MsiEncryptionKeyDbpassword, useMsCompatibility: true,
                                                          useBackwardSalt: true);
                Aes256Key aes256Key = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.LocalGuidCryptoKey);

                string encryptedPassword;
                new CryptoManager().Encrypt(this.Password, new CryptoKeyBase[] { oldKeys, aes256Key }, out encryptedPassword);

                // Values are quoted key=value pairs, and DBPROTOCOLENCRYPTION is "1" or "0".
                // DBPWDENC interpolates a bool, so it reads "True". An exception anywhere returns
                // an empty string.
                commandLineArgs = $"DATABASESERVER=\"{this.Server}\" " +
                                  $"DATABASENAME=\"{this.DatabaseName}\" DATABASETYPE=\"{this.DatabaseType.ToString()}\" " +
                                  $"DATABASEUSER=\"{this.UserName}\" DATABASEPASSWORD=\"{encryptedPassword}\" " +
                                  $"DBPROTOCOLENCRYPTION=\"{(this.ProtocolEncryption ? "1" : "0")}\" DBPWDENC=\"{true}\"";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return commandLineArgs;
        }

        /// <summary>
        /// Stores settings in the registry.
        /// </summary>
        /// <returns>True, if successful; false, if failed.</returns>
        public bool SaveToRegistry(RegistryLocation registryLocation,
                                  IEncryptionKeyProvider encryptionKeyProvider)
        {
            bool success = false;
            try
            {
                // success starts true and each write is combined with &=, which does not
                // short-circuit. Every value is therefore still written after an earlier failure,
                // and the result is false if any write failed.
                success = true;

                success &= RegistryOperations.SetString(registryLocation, REG_KEY_DBSERVER, Server);
                success &= RegistryOperations.SetString(registryLocation, REG_KEY_DBNAME, DatabaseName);
                success &= RegistryOperations.SetString(registryLocation, REG_KEY_DBUSER, UserName);

                string encDbpassword;

                if (Password != null)
                {
                    // Saving encrypts with the provider's CryptoKey, while FromRegistry decrypts
                    // with its LegacyExKey; both add the singleton AES key.
                    CryptoKeyBase lastKey = new OldCryptoKeys(encryptionKeyProvider.CryptoKey, useMsCompatibility: true);
                    Aes256Key aes256Key = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.LocalGuidCryptoKey);
                    new CryptoManager().Encrypt(Password, new CryptoKeyBase[] { lastKey, aes256Key }, out encDbpassword);

                    success &= RegistryOperations.SetBinary(registryLocation, REG_KEY_DBPASSWORDEX, encDbpassword.GetBytesEncodingAgnostic());
                }
                else
                {
                    // A null password is stored as an empty binary value rather than removing the
                    // value.
                    success &= RegistryOperations.SetBinary(registryLocation, REG_KEY_DBPASSWORDEX, new byte[] { });
                }

                // Stored upper-case and parsed case-insensitively by FromRegistry; DbType.MSSQL is
                // written as "MSSQL".
                success &= RegistryOperations.SetString(registryLocation, REG_KEY_DBTYPE, DatabaseType.ToString().ToUpper());
                success &= RegistryOperations.SetDWord(registryLocation, REG_KEY_DBPROTOCOL_ENCRYPTION, ProtocolEncryption ? 1 : 0);
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        #endregion Public methods

        #region Implementation of ICloneable

        public ConnectionSettings Clone()
        {
            // The as cast yields null if the interface Clone returns anything other than a
            // ConnectionSettings.
            return (this as IConnectionSettings).Clone() as ConnectionSettings;
        }

        protected override IConnectionSettings CloneInternal()
        {
            IConnectionSettings cloned = null;
            try
            {
                // Rebuilt through the constructor, so UseWindowsAuthentication is derived again
                // from user and password; on an exception null is returned.
                cloned = new ConnectionSettings(this.Server,
                                                this.DatabaseName,
                                                this.UserName,
                                                this.Password,
                                                this.DatabaseType,
                                                this.ProtocolEncryption);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return cloned;
        }
        #endregion Implementation of ICloneable

    }
}
