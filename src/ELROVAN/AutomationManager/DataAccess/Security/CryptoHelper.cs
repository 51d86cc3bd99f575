/*
 * Reads which encryption method the datastore uses from a global database setting, and re-encrypts
 * stored parameter values between the legacy parameter key and the datastore's AES-256 key.
 * TryGetEncryptionMethodFromDb initializes the shared Datastore with the given connection
 * settings, borrows a pooled client and hands it back in a finally block. Both public re-encrypt
 * methods go through Reencrypt, which decrypts with either known key and then encrypts with the
 * chosen target key.
 */
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Security;

namespace ELROVAN.AutomationManager.DataAccess.Security
{
    public class CryptoHelper
    {
        /// <summary>
        /// Yields Aes256 unless the DBCRYPTOTYPE global setting is read; the returned Result
        /// reports the first failing step: invalid settings, datastore initialization, client
        /// checkout or the setting read.
        /// </summary>
        public static Result TryGetEncryptionMethodFromDb(IConnectionSettings connectionSettings, out CryptoType encryptionMethod)
        {
            Setting setting;
            IDbClient dbClient = null;
            Result result;

            // Assigned before any step so the out value is Aes256 on every failure path, including
            // exceptions.
            encryptionMethod = CryptoType.Aes256;
            try
            {
                if (connectionSettings.IsValid)
                {
                    if (Datastore.Initialize(connectionSettings, ELROVAN.AutomationManager.DataAccess.DatabaseClientFactory.TableNameProvider))
                    {
                        if ((result = Datastore.ClientPool.TryGetClient(out dbClient)).IsOk)
                        {
                            if (((result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetGlobalSetting(dbClient,
                                                                                                                          SettingType.DBCRYPTOTYPE,
                                                                                                                          out setting)).IsOk))
                            {
                                // The stored setting text is converted to CryptoType, with Wisdom
                                // passed as the conversion's default value.
                                encryptionMethod = setting.Value.ToEnum<CryptoType>(true, CryptoType.Wisdom, false);
                            }
                        }
                    }
                    else
                    {
                        result = new FailedResult("Unable to initialize the datastore at startup");
                    }
                }
                else
                {
                    result = new FailedResult("Invalid database connection settings were provided");
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                // The exception is both wrapped in the Result and written to the diagnostics
                // trace.
                ELROVANDiagnostics.Trace($"{ex}");
            }
            finally
            {
                // Runs on every path, including those that end before a client was taken, when
                // dbClient is still null.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Re-encrypts a parameter value (legacy or AES encrypted) with the legacy parameter key; returns the value as given
        /// when <paramref name="reencrypt"/> is false or it cannot be decrypted.
        /// </summary>
        public static string ReencryptAESValueToLegacy(string value, bool reencrypt)
        {
            return Reencrypt(value, reencrypt, LegacyParameterKeys());
        }

        /// <summary>
        /// Re-encrypts a parameter value (legacy or AES encrypted) with the AES key of the datastore; returns the value as given
        /// when <paramref name="reencrypt"/> is false or it cannot be decrypted.
        /// </summary>
        public static string ReencryptLegacyValueToAES(string value, bool reencrypt)
        {
            return Reencrypt(value, reencrypt, new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey));
        }

        /// <summary>
        /// Builds a new legacy key object on each call; Reencrypt uses it both as a decryption
        /// candidate and as the target key for the legacy direction.
        /// </summary>
        private static OldCryptoKeys LegacyParameterKeys()
        {
            return new OldCryptoKeys(19700219, "$%^&(^-+=/; *", false, true, false, CryptoManager.LegacyCryptoTypes.NormalAndEx);
        }

        private static string Reencrypt(string value, bool reencrypt, CryptoKeyBase targetKey)
        {
            // Null or empty values and a false flag pass through untouched, without creating a
            // CryptoManager.
            if (!reencrypt || string.IsNullOrEmpty(value))
                return value;

            var cryptoManager = new CryptoManager();
            // Both keys are offered for decryption, so a value encrypted with either the legacy or
            // the AES key can be converted in either direction.
            object[] keys = { LegacyParameterKeys(), new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey) };
            // If decryption or re-encryption fails, the original value is returned unchanged
            // instead of an error.
            if (cryptoManager.Decrypt(value, keys, out SecureString clearValue) && cryptoManager.Encrypt(clearValue, targetKey, out string encrypted))
                return encrypted;

            return value;
        }
    }
}
