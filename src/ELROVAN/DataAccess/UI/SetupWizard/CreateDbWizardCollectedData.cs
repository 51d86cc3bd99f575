using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.SetupWizard.Pages;
using GalvoMex;

namespace ELROVAN.DataAccess.UI.SetupWizard
{
    /// <summary>
    /// What the pages of the <see cref="CreateDbWizard"/> collect: the DBA connection and the database to create.
    /// </summary>
    public class CreateDbWizardCollectedData
    {
        private IConnectionSettings _dbaConnectionSettings;

        public CreateDbWizardCollectedData()
        {
            CreateDatabaseInfo = new CreateDbProperties();
        }

        /// <summary>Connection of an account that may create databases and logins; setting it renews <see cref="DBAConnectionPool"/>.</summary>
        public IConnectionSettings DBAConnectionSettings
        {
            get { return _dbaConnectionSettings; }
            set
            {
                _dbaConnectionSettings = value;
                if (DBAConnectionPool != null)
                    DBAConnectionPool.Dispose();
                DBAConnectionPool = value == null ? null : new DbaConnectionPool(value);
            }
        }

        public DbaConnectionPool DBAConnectionPool { get; private set; }

        /// <summary>Name, files and login of the database to create.</summary>
        public CreateDbProperties CreateDatabaseInfo { get; set; }
    }

    /// <summary>
    /// Clients connected with the DBA connection settings.
    /// </summary>
    public sealed class DbaConnectionPool : System.IDisposable
    {
        private readonly DbClientPool _pool;

        internal DbaConnectionPool(IConnectionSettings connectionSettings)
        {
            _pool = new DbClientPool(connectionSettings, null);
        }

        /// <summary>Whether the server can be reached with these settings.</summary>
        public Result TryConnect()
        {
            IDbClient dbClient;
            Result result = _pool.TryGetClient(out dbClient);
            _pool.ReturnClient(ref dbClient);
            return result;
        }

        public Result TryGetClient(out IDbClient dbClient)
        {
            return _pool.TryGetClient(out dbClient);
        }

        public void ReturnClient(ref IDbClient dbClient)
        {
            _pool.ReturnClient(ref dbClient);
        }

        public void Dispose()
        {
            _pool.Dispose();
        }
    }

    /// <summary>
    /// Names of the pages of the <see cref="CreateDbWizard"/>.
    /// </summary>
    public static class CreateDbPages
    {
        public const string CreateDbWelcomeWizardPageName = PageNames.WELCOME;
        public const string CreateDbConnectionPageName = PageNames.CONNECT_TO_SERVER;
        public const string CreateDbDB2ChooseDbNameWizardPageName = PageNames.DB2_CHOOSE_DB_NAME;
        public const string CreateDbChooseDbNameWizardPageName = PageNames.CHOOSE_DB_NAME;
        public const string CreateDbMSSQLFilesName = PageNames.MSSQL_DB_FILES;
        public const string CreateDbOracleFilesName = PageNames.ORACLE_DB_FILES;
        public const string CreateDbMSAzureDBStoragePageName = PageNames.MSAZURE_DB_STORAGE;
        public const string CreateDbAuthenticationClassicWizardPageName = PageNames.AUTHENTICATE;
        public const string CreateDbMSSQLAuthenticationName = PageNames.MSQL_AUTHENTICATE;
        public const string CreateDbSummaryPageName = PageNames.SUMMARY;
        public const string CreateDbExecutionProgressWizardPageName = PageNames.EXECUTION;
        public const string CreateDbFinishPageName = PageNames.FINISH;
    }

    /// <summary>
    /// Auto growth units as the summary page names them: a growth by percentage is shown with the lblKB unit ("%").
    /// </summary>
    internal static class Granularity
    {
        public const DatabaseFileGrowType KB = DatabaseFileGrowType.Percentage;
        public const DatabaseFileGrowType MB = DatabaseFileGrowType.MB;
    }
}
