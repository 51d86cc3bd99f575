namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    /// <summary>
	/// Definition of a varbinary(7000) column
	/// </summary>
	public class DbVarBinary7000ColumnDefinition : DbColumnDefinition
	{
		/// <summary>
		/// Creates a new column definition
		/// </summary>
		/// <param name="name">The name of the column to create</param>
		/// <param name="isNullable">True if the column is nullable, false otherwise</param>
		public DbVarBinary7000ColumnDefinition(string name, bool isNullable)
			: base(name, isNullable)
		{
		}

		/// <summary>
		/// Get the sql for the default value
		/// </summary>
		/// <returns>The sql for the column default value or String.Empty if there is no default value</returns>
		protected override string GetDefaultValueSql(DbType dbType)
		{
			// Binary columns don't have a default value, so we return empty string
			return string.Empty;
		}

		/// <summary>
		/// Get the sql for the data type of this column
		/// </summary>
		/// <returns>The Sql for the data type for this column</returns>
		internal override string GetDataTypeSql(DbType dbType)
		{
		    switch (dbType)
		    {
                case DbType.MYSQL:
                    return string.Format("BLOB");
                case DbType.DB2:
                    return string.Format("CHAR ({0}) FOR BIT DATA", 7000);
                case DbType.ORACLE:
                    return string.Format("BLOB");
                default:
			        return string.Format("varbinary({0})", 7000);
		    }
		}
	}
}
