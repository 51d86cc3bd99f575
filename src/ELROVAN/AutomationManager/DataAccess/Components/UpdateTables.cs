/*
 * Gives string constants for the column names of the file, product, update history and update
 * tables and views, one static class per table or view, so queries and readers share one spelling
 * of each name.
 */
namespace ELROVAN.AutomationManager.DataAccess.Components
{
    // Column names of the update tables and views ([dbo].[file], [update_history], [agent_updates],
    // [dispatcher_updates], [component_updates]); the views show the file and product columns of each update.

    internal static class dbo_file
    {
        /// <summary>
        /// The file key column is file_id, not id.
        /// </summary>
        public const string ID = "file_id";
        public const string Name = "name";
        public const string CRC32 = "crc32";
        public const string Attributes = "attributes";
        public const string DateTime = "datetime";
        public const string Length = "length";
    }

    internal static class dbo_product
    {
        public const string Name = "product_name";
    }

    internal static class dbo_update_history
    {
        public const string UpdateGuid = "update_guid";
    }

    /// <summary>
    /// The agent, dispatcher and component update views use the same four column names, so these
    /// three classes differ only in the view they name.
    /// </summary>
    internal static class dbo_agent_updates
    {
        public const string Guid = "guid";
        public const string Path = "path";
        public const string Version = "version";
        public const string Type = "type";
    }

    internal static class dbo_dispatcher_updates
    {
        public const string Guid = "guid";
        public const string Path = "path";
        public const string Version = "version";
        public const string Type = "type";
    }

    internal static class dbo_component_updates
    {
        public const string Guid = "guid";
        public const string Path = "path";
        public const string Version = "version";
        public const string Type = "type";
    }
}
