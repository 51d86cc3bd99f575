/*
 * Describes one index column with its sort direction and renders it as a fragment of an index
 * column list.
 */
namespace ELROVAN.DataAccess.DbSchema
{
    public class DbIndexColumnDefinition
    {
        public string ColumnName { get; private set; }

        public DbSortOrder SortOrder { get; private set; }

        public DbIndexColumnDefinition(string columnName, DbSortOrder sortOrder = DbSortOrder.Ascending)
        {
            ColumnName = columnName;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Gives the same text for every vendor; for example Name with Descending gives "Name
        /// DESC".
        /// </summary>
        internal string GetDefinitionSql(DbType dbType)
        {
            var sortOrder = SortOrder == DbSortOrder.Ascending ? "ASC" : "DESC";

            return string.Format("{0} {1}", ColumnName, sortOrder);
        }
    }
}
