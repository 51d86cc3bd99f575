namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    /// <summary>
    /// Column names of the repository tables; each is also the name of the parameter that sets the column.
    /// </summary>
    internal static class Mapper
    {
        internal static class Module
        {
            public const string GUID = "GUID";
            public const string NAME = "strName";
            public const string DESCRIPTION = "strDescription";
            public const string ENABLED = "ysnEnabled";
            public const string TASKS = "imgTasks";
            public const string FOLDER_GUID = "FolderGUID";
        }
    }

    internal static class DataAccessConstants
    {
        /// <summary>{0}: a SELECT ... FROM statement, restricted to the row of parameter @GUID.</summary>
        public const string SQL_SELECT = "{0} WHERE GUID = @GUID";
    }
}

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    /// <summary>
    /// Columns shared by the repository tables (tblModules, tblProjects, ...).
    /// </summary>
    internal static class DataAccessColumns
    {
        public const string GUID = "GUID";
        public const string NAME = "strName";
        public const string DESCRIPTION = "strDescription";
        public const string FOLDER_GUID = "FolderGUID";
        public const string PROPERTIES = "imgProperties";
    }

    internal static class RepositoryDataAccessColumns
    {
        public const string ENABLED = "ysnEnabled";
    }

    internal static class SQLFormatString
    {
        /// <summary>{0}: a SELECT ... FROM statement, restricted to the row whose key is parameter @GUID.</summary>
        public const string SELECT_ONE_FOREIGN_KEY = "{0} WHERE GUID = @GUID";
    }
}

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    internal static class EdmDataAccess
    {
        /// <summary>{0}: a SELECT ... FROM statement, restricted to the runbook of parameter @RunbookGUID.</summary>
        public const string SQL_BUILDER_WHERE = "{0} WHERE GUID = @RunbookGUID";
    }
}
