/*
 * String keys that identify each setup wizard page. Database-specific steps get their own keys, so
 * the wizard can branch by server type.
 */
namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    /// <summary>
    /// Contains the names of all pages within the setup wizard.
    /// </summary>
    public class PageNames
    {
        public const string WELCOME = "welcome";
        public const string CONNECT_TO_SERVER = "connecttoserver";
        /// <summary>
        /// DB2 has its own name-selection page, separate from the CHOOSE_DB_NAME page used for the
        /// other servers.
        /// </summary>
        public const string DB2_CHOOSE_DB_NAME = "db2choosedbname";
        public const string CHOOSE_DB_NAME = "choosedbname";
        /// <summary>
        /// File and storage pages exist only for MSSQL, Oracle and Azure.
        /// </summary>
        public const string MSSQL_DB_FILES = "mssql_dbfiles";
        public const string ORACLE_DB_FILES = "ora_dbfiles";
        public const string MSAZURE_DB_STORAGE = "msazure_dbstorage";
        public const string AUTHENTICATE = "authenticate";
        public const string MSQL_AUTHENTICATE = "mssql_authenticate";
        public const string SUMMARY = "summary";
        public const string FINISH = "finish";
        public const string EXECUTION = "execution";
    }
}
