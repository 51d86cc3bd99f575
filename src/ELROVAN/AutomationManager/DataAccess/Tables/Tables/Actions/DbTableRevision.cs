namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions
{
    /// <summary>
    /// Base class for objects that handle database revisions
    /// </summary>
    internal abstract class DbTableRevision : DbTableAction
    {
        /// <summary>
        /// The database revision level that this action was introduced in.
        /// </summary>
        public int DbLevel { get; private set; }

        /// <summary>
        /// Initializes the instance
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the table being modified</param>
        /// <param name="sql">the SQL to be used to modify the table</param>
        protected DbTableRevision(int dbLevel, string tableName, string sql) : base(tableName, sql)
        {
            this.DbLevel = dbLevel;
        }
    }
}
