/*
 * Names the resources behind the progress messages, error messages and SQL texts that the table
 * manager and data converters use. Each property looks up its text by name in the culture held in
 * resourceCulture, reading it again on every call. ResourceManager.GetString returns null when no
 * resource has that name.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Properties {
    /// <summary>
    ///   The resource names of the strongly-typed resource class and the resources the table manager and the data
    ///   converters use besides them.
    /// </summary>
    internal partial class Resources {

        /// <summary>
        /// Each constant pairs a numbered key with the resource name of a table or revision-level
        /// progress or error message; being private constants, they can only be used inside this
        /// class.
        /// </summary>
        private const string Key10169 = "CheckingExplicitTeamMembers";
        private const string Key10170 = "ConvertingCustomPropertiesToGlobalVariables";
        private const string Key5557 = "CreatingTable";
        private const string Key5558 = "CreatingTableIndex";
        private const string Key5982 = "ErrorCheckingTableColumnExists";
        private const string Key5983 = "ErrorCheckingTableIndexExists";
        private const string Key5984 = "ErrorCreatingTable";
        private const string Key5985 = "ErrorCreatingTableIndex";
        private const string Key10171 = "ErrorUpdatingDatastoreRevisionLevel";
        private const string Key5076 = "ErrorUpdatingTableDefinition";
        private const string Key10172 = "UpdatingDatastoreRevisionLevel";
        private const string Key4615 = "UpdatingTableDefinition";

        /// <summary>Name of the database client parameter, for argument exceptions.</summary>
        internal static string ErrDbClient { get { return ResourceManager.GetString("ErrDbClient", resourceCulture); } }

        /// <summary>Name of the table name parameter of <see cref="SQLPrimaryKey"/>.</summary>
        internal static string ParamTableName { get { return ResourceManager.GetString("ParamTableName", resourceCulture); } }

        /// <summary>SQL Server: the name of the primary key constraint of a table.</summary>
        internal static string SQLPrimaryKey { get { return ResourceManager.GetString("SQLPrimaryKey", resourceCulture); } }

        /// <summary>Root element of new global settings.</summary>
        internal static string kNameamGlobalSettings { get { return ResourceManager.GetString("kNameamGlobalSettings", resourceCulture); } }

        /// <summary>
        /// Failure text TrySaveSettings returns, without touching the database, when the settings
        /// XML has no owner document.
        /// </summary>
        internal static string GlobalSettingsMalformed { get { return ResourceManager.GetString("GlobalSettingsMalformed", resourceCulture); } }

        /// <summary>
        /// Like every property here, these look up the string literal and not the property name, so
        /// renaming a resource means changing the literal.
        /// </summary>
        internal static string GetGlobalCustomSettings { get { return ResourceManager.GetString("GetGlobalCustomSettings", resourceCulture); } }

        internal static string CreateGlobalCustomSettings { get { return ResourceManager.GetString("CreateGlobalCustomSettings", resourceCulture); } }

        internal static string UpdateGlobalCustomSettings { get { return ResourceManager.GetString("UpdateGlobalCustomSettings", resourceCulture); } }

        internal static string GetVariableCategories { get { return ResourceManager.GetString("GetVariableCategories", resourceCulture); } }

        internal static string GetGlobalVariables { get { return ResourceManager.GetString("GetGlobalVariables", resourceCulture); } }

        internal static string GetGlobalTenantVariables { get { return ResourceManager.GetString("GetGlobalTenantVariables", resourceCulture); } }

        internal static string GetTeamAgentVariables { get { return ResourceManager.GetString("GetTeamAgentVariables", resourceCulture); } }

        internal static string GetAgentSettings { get { return ResourceManager.GetString("GetAgentSettings", resourceCulture); } }

        internal static string GetTeamSettings { get { return ResourceManager.GetString("GetTeamSettings", resourceCulture); } }

        internal static string SaveAgentSettings { get { return ResourceManager.GetString("SaveAgentSettings", resourceCulture); } }

        internal static string SaveTeamSettings { get { return ResourceManager.GetString("SaveTeamSettings", resourceCulture); } }
    }
}
