using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;

namespace ELROVAN.AutomationManager.DataAccess.Security
{
    public class CryptoHelper
    {
        public static Result TryGetEncryptionMethodFromDb(IConnectionSettings connectionSettings, out CryptoType encryptionMethod)
        {
            Setting setting;
            IDbClient dbClient = null;
            Result result;

            encryptionMethod = CryptoType.Aes256;
            try
            {
                if (connectionSettings.IsValid)
                {
                    if (Datastore.Initialize(connectionSettings, ELROVAN.AutomationManager.DataAccess.Common.DatabaseClientFactory.TableNameProvider))
                    {
                        if ((result = Datastore.ClientPool.TryGetClient(out dbClient)).IsOk)
                        {
                            if (((result = ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryGetGlobalSetting(dbClient,
                                                                                                                          SettingType.DBCRYPTOTYPE,
                                                                                                                          out setting)).IsOk))
                            {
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
                ELROVANDiagnostics.Trace($"{ex}");
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }
    }
}
