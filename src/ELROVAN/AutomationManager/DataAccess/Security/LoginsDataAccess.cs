/*
 * Decides whether a login may use the system by checking it against the managementaccess table,
 * and answers two setup questions about security data. TryGetAccountAccess takes a Wisdom or
 * Windows user from the request, reads its row, decrypts the sent password and compares it with
 * the stored hash or legacy encrypted form. It then narrows authorization with flag bits and an
 * optional password-age policy, which PasswordAge reads from XML. TryValidatePublicAccount checks
 * the public account against a global setting or the product edition's default password. The two
 * count queries report whether any unlocked login or any security-role row exists. Each method
 * uses an IDbClient supplied by the caller and closes its reader in a finally block.
 */
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Obsolete;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Data;
using System.Security;
using System.Xml;
using static ELROVAN.AutomationManager.Entities.Security.AuthorizationEntity;

namespace ELROVAN.AutomationManager.DataAccess.Security
{
    /// <summary>
    /// Password-age policy: disabled with 60 days when no XML is given, otherwise taken from the
    /// node's enabled attribute and a sibling element.
    /// </summary>
    public class PasswordAge
    {
        public bool Enabled { get; private set; }
        public int Value { get; private set; }

        public PasswordAge(XmlNode xml)
        {
            Enabled = false;
            Value = 60;

            if (xml != null)
            {
                Enabled = xml.GetBoolAttributeValue("enabled", false);
                // The day count is read from the parent, so the given node must be a child of the
                // element that holds PasswordAge; if that element is absent the value is 60.
                Value = xml.ParentNode.GetIntNodeValue("PasswordAge", 60);
            }
        }
    }

    public class PasswordProperty
    {
        public bool Enabled { get; private set; }
        public int Value { get; private set; }

        public PasswordProperty(string name, XmlNode xml)
        {
            Enabled = false;
            Value = 60;

            if (xml != null)
            {
                Enabled = xml.GetBoolAttributeValue("enabled", false);
                // Value is 60 when xml is null but 0 when the node exists and the named sibling
                // element does not.
                Value = xml.ParentNode.GetIntNodeValue(name, 0);
            }
        }
    }

    public class LoginsDataAccess
    {
        // Security Login flags (ManagementAccess.flagfield)
        private const long AM_LOGIN_USE_GLOBALPWSEC = 1;    // if set: login will use the global password security policy
        private const long AM_LOGIN_ACCOUNT_ISLOCKED = 2;   // if set: login account is locked
        private const long AM_LOGIN_PASSWORD_MUSTCHANGE = 4;    // if set: login user with expired password

        /// <summary>
        /// Both flags are set only by TryGetAccountAccess; the private constructor keeps other code
        /// from creating instances.
        /// </summary>
        public bool IsAuthenticated { get; private set; }
        public bool IsAuthorized { get; private set; }

        private LoginsDataAccess() { }

        /// <summary>
        /// Always assigns loginsDataAccess, with both flags false when the login is missing, the
        /// query fails or no row matches; the Result reports DataOKResult(1) only when a row was
        /// read.
        /// </summary>
        public static Result TryGetAccountAccess(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out LoginsDataAccess loginsDataAccess)
        {
            Result result;

            bool isAuthenticated = false;
            bool isAuthorized = false;
            IDataReader dataReader = null;
            bool hasFlags;

            AuthenticationTypes authenticationType;
            string sql, login, encryptedPassword = string.Empty;
            string storedPassword;
            SecureString clearTextPassword;
            CryptoKeyBase oldCryptoKey;
            CryptoKeyBase aes256CryptoKey;
            XmlDocument options;
            long flags;
            DateTime lastAccess;
            DateTime lastPasswordSet;

            loginsDataAccess = null;

            authenticationType = authenticationRequest.AuthenticationType;
            // Only Wisdom and Windows requests yield a login name; any other type leaves it null
            // and fails the check below.
            login = authenticationType == AuthenticationTypes.Wisdom ? authenticationRequest.WisdomUser : authenticationType == AuthenticationTypes.Windows ? authenticationRequest.WindowsUser.Name : null;

            if (authenticationType == AuthenticationTypes.Wisdom)
            {
                encryptedPassword = authenticationRequest.WisdomPasswordEncrypted;
            }

            if (string.IsNullOrEmpty(login))
            {
                result = new FailedResult("Login name is required to validate the account");
            }
            else
            {
                try
                {
                    using (IDbCommand dbCommand = dbClient.GetCommand())
                    {
                        // Stays true unless the first query fails and the database reports that
                        // managementaccess has no flagfield column.
                        hasFlags = true;

                        dbCommand.CommandType = CommandType.Text;
                        sql = "select login, password, type, flagfield, options, seclastaccess from managementaccess where login = @Login";

                        // The login is lowercased before the lookup, so stored login names must be
                        // lowercase to match.
                        dbCommand.AddParameterWithValue("@Login", login.ToLowerInvariant());
                        dbCommand.CommandText = sql;

                        if (!(result = dbClient.TryExecuteReader(dbCommand, out dataReader, false)).IsOk)
                        {
                            // A lost connection is not rethrown; result stays failed and the
                            // method returns it with both flags false.
                            if (!result.NotConnected)
                            {
                                // The original exception is rethrown, to the catch below, when the
                                // column check itself fails or the column exists, meaning the
                                // failure has another cause.
                                if (!dbClient.TryColumnExists("flagfield", "managementaccess", out hasFlags).IsOk || hasFlags)
                                {
                                    throw ((FailedResult)result).Exception;
                                }
                            }
                        }

                        if (!hasFlags)
                        {
                            // Fallback for tables without the flag columns: empty literals keep
                            // the column positions so the row is read the same way.
                            sql = "select login, password, type, '', options, '' from managementaccess where login = @Login";

                            dbCommand.AddParameterWithValue("@Login", login.ToLowerInvariant());
                            dbCommand.CommandType = CommandType.Text;
                            dbCommand.CommandText = sql;

                            result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
                        }

                        if (result.IsOk)
                        {
                            if (dataReader.Read())
                            {
                                if (authenticationType == AuthenticationTypes.Windows)
                                {
                                    // A Windows user counts as authenticated once its row exists;
                                    // authorization also needs flagfield read as true and matching
                                    // account types, with Unknown on either side accepted.
                                    isAuthenticated = true;

                                    WindowsAccountType accountType = dataReader.GetIntAsEnum<WindowsAccountType>("type", WindowsAccountType.Unknown);

                                    if (dataReader.GetBoolean("flagfield") && (authenticationRequest.WindowsUser.Type == accountType || authenticationRequest.WindowsUser.Type == WindowsAccountType.Unknown || accountType == WindowsAccountType.Unknown))
                                    {
                                        isAuthorized = true;
                                    }
                                }
                                else
                                {
                                    storedPassword = dataReader.GetString("password");

                                    // ROA_AES256 requests are decrypted with the request's shared
                                    // secret; others try the legacy key and then the datastore AES
                                    // key.
                                    if (authenticationRequest.RemoteEncryptionType == AuthenticationEntity.enuRemoteEncryptionTypes.ROA_AES256)
                                    {
                                        RemoteCryptoMethods.DecryptROAString(authenticationRequest.SharedSecret, encryptedPassword, true, out clearTextPassword);
                                    }
                                    else
                                    {
                                        oldCryptoKey = new OldCryptoKeys(ElrovanConstants.CRYPTOKEY, false);

                                        aes256CryptoKey = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);

                                        new CryptoManager().Decrypt(encryptedPassword, new CryptoKeyBase[] { oldCryptoKey, aes256CryptoKey }, out clearTextPassword);
                                    }

                                    // Authorization starts from flagfield read as a boolean; the
                                    // checks below can only clear it, never set it.
                                    isAuthorized = dataReader.GetBoolean("flagfield");

                                    // When decryption produced no clear text, isAuthenticated
                                    // stays false.
                                    if (clearTextPassword != null)
                                    {
                                        if (ELROVANHash.CheckHash(clearTextPassword.ToNormalString(), storedPassword))
                                        {
                                            isAuthenticated = true;
                                        }
                                        else
                                        {
                                            // Fallback for passwords stored in the older form: the
                                            // clear text is encrypted with Crypto.CryptoType.AA
                                            // and compared to the stored string.
                                            isAuthenticated = Crypto.Encrypt(clearTextPassword.ToNormalString(), Crypto.CryptoType.AA, false) == storedPassword;
                                        }
                                    }

                                    // Lock, must-change and password-age rules apply only when the
                                    // row came from the query with flag columns.
                                    if (hasFlags)
                                    {
                                        options = dataReader.GetXmlDocument("options", XmlEncodingType.UTF_16);
                                        flags = dataReader.GetLong("flagfield");
                                        lastAccess = dataReader.GetDateTime("seclastaccess");

                                        // Example: flags 5 (global policy plus must-change) clears
                                        // authorization; flags 1 passes both this and the lock
                                        // check.
                                        isAuthorized = isAuthorized ? (flags & AM_LOGIN_PASSWORD_MUSTCHANGE) != AM_LOGIN_PASSWORD_MUSTCHANGE : false;
                                        isAuthorized = isAuthorized ? (flags & AM_LOGIN_ACCOUNT_ISLOCKED) != AM_LOGIN_ACCOUNT_ISLOCKED : false;

                                        // Password age is enforced only when the global-policy bit
                                        // is set, the options XML parsed, the policy is enabled
                                        // and a seclastchange node exists.
                                        if ((flags & AM_LOGIN_USE_GLOBALPWSEC) == AM_LOGIN_USE_GLOBALPWSEC)
                                        {
                                            if (options != null)
                                            {
                                                if (passwordAge.Enabled)
                                                {
                                                    if (options.DocumentElement.NodeExist("seclastchange"))
                                                    {
                                                        lastPasswordSet = options.DocumentElement.GetDateTimeNodeValue("seclastchange");
                                                        // Compares against the stored last access, not the
                                                        // current time; example: with Value 60, a change on
                                                        // day 0 and last access on day 70, day 60 is not
                                                        // later than day 70, so authorization is cleared.
                                                        isAuthorized = isAuthorized ? lastPasswordSet.AddDays(passwordAge.Value) > lastAccess : false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                result = new DataOKResult(1);
                            }

                            // Closed here on success; the finally block still calls CloseReader
                            // for the paths that exit early.
                            dataReader.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = new FailedResult(ex);
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    dbClient.CloseReader(ref dataReader);
                }
            }

            loginsDataAccess = new LoginsDataAccess()
            {
                IsAuthenticated = isAuthenticated,
                IsAuthorized = isAuthorized,
            };

            return result;
        }

        /// <summary>
        /// Only applies to users the product edition accepts as public access users; others leave
        /// isAuthenticated false without touching the database.
        /// </summary>
        public static void TryValidatePublicAccount(IDbClient dbClient, AuthenticationEntity authenticationRequest, out bool isAuthenticated)
        {
            SecureString candidateClearTextPassword;
            CryptoKeyBase oldCryptoKey;
            CryptoKeyBase aes256CryptoKey;

            isAuthenticated = false;

            if (ELROVAN.AutomationManager.Common.ProductEdition.IsValidPublicAccessUser(authenticationRequest.WisdomUser))
            {
                Result result;

                if ((result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetGlobalSetting(dbClient,
                                                                                                            SettingType.PUBLICACCESSPASSWORD,
                                                                                                            out ELROVAN.AutomationManager.Entities.Setting setting)).IsOk)
                {
                    oldCryptoKey = new OldCryptoKeys(ElrovanConstants.CRYPTOKEY, false);

                    aes256CryptoKey = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);

                    // Decryption tries the legacy key and then the datastore AES key; a null
                    // result leaves isAuthenticated false.
                    new CryptoManager().Decrypt(authenticationRequest.WisdomPasswordEncrypted, new CryptoKeyBase[] { oldCryptoKey, aes256CryptoKey }, out candidateClearTextPassword);

                    if (candidateClearTextPassword != null)
                    {
                        // When the PUBLICACCESSPASSWORD setting has a stored record, its hash
                        // decides; otherwise the product edition's own public password check is
                        // used.
                        if (result.HasRecordsAffected)
                        {
                            if (ELROVANHash.CheckHash(candidateClearTextPassword.ToNormalString(), setting.Value))
                            {
                                isAuthenticated = true;
                            }
                        }
                        else
                        {
                            isAuthenticated = ELROVAN.AutomationManager.Common.ProductEdition.IsValidPublicAccessPassword(candidateClearTextPassword);
                        }
                    }
                }
                else
                {
                    // A failed setting read throws instead of returning a Result, so callers must
                    // handle the exception.
                    throw ((FailedResult)result).Exception;
                }
            }
        }

        /// <summary>
        /// Counts logins with a non-empty name and password, a non-null type and the lock bit
        /// clear; hasEnabledLogins is true when the count is above zero.
        /// </summary>
        public static Result TryCheckHasEnabledLogins(IDbClient dbClient, out bool hasEnabledLogins)
        {
            Result result;

            IDataReader dataReader = null;

            hasEnabledLogins = false;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // The lock constant is interpolated into the SQL text, so the bit test runs in
                    // the database for each row.
                    dbCommand.CommandText = $@"select count(*) as c0 from managementaccess where login is not null and login <> '' and password is not null and password <> '' and type is not null and ( ( flagfield & { AM_LOGIN_ACCOUNT_ISLOCKED }) <> { AM_LOGIN_ACCOUNT_ISLOCKED })";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader, true)).IsOk)
                    {
                        if (dataReader.Read())
                        {
                            hasEnabledLogins = dataReader.GetInt("c0") > 0;

                            // Without a row, result keeps the value from TryExecuteReader and
                            // hasEnabledLogins stays false.
                            result = new DataOKResult(1);
                        }

                        dataReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }

        /// <summary>
        /// Counts menudisabled rows whose groupid equals securityRoleGroupSecurity;
        /// hasSecurityRoles is true when the count is above zero, and false on any failure.
        /// </summary>
        public static Result TryCheckHasSecurityRoles(IDbClient dbClient, out bool hasSecurityRoles)
        {
            Result result;
            const int securityRoleGroupSecurity = 22;

            IDataReader dataReader = null;

            hasSecurityRoles = false;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    string sql = $"select count(*) as c0 from menudisabled where groupid = {securityRoleGroupSecurity}";

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader, true)).IsOk)
                    {
                        if (dataReader.Read())
                        {
                            hasSecurityRoles = dataReader.GetInt("c0") > 0;

                            result = new DataOKResult(1);
                        }

                        dataReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // Runs on every path; dataReader is still null if the query threw before the
                // reader was created.
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }
    }
}
