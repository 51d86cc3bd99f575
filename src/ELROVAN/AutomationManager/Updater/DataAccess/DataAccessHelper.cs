using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;

namespace ELROVAN.AutomationManager.Updater.DataAccess
{
    /// <summary>
    /// What the updater needs to reach the console's datastore.
    /// </summary>
    public static class DataAccessHelper
    {
        private static readonly ITableNameProvider _TableNameProvider = new ELROVAN.AutomationManager.DataAccess.TableNameProvider();

        /// <summary>Key provider of the console's stored credentials (its LocalGuidCryptoKey is set at start-up).</summary>
        public static IEncryptionKeyProvider ConsoleEncryptionKeyProvider
        {
            get { return Singleton<EncryptionKeyProvider>.Instance; }
        }

        public static ITableNameProvider TableNameProvider
        {
            get { return _TableNameProvider; }
        }
    }
}
