namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    /// <summary>
    /// Defines a dataaccess database table column of type 'int'
    /// </summary>
    public class DbIntColumnDefinition : DbColumnDefinition
    {
        /// <summary>
        /// The default value for the definition
        /// </summary>
        public int? DefaultValue { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbIntColumnDefinition"/>
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="isNullable">Control nullable elements. If it is false this column will have 'NOT NULL'. and Also Definition will be updted as 'ALTER TABLE []ALTER COLUMN [] </param>
        /// <param name="defaultValue">The default value of the column</param>
        public DbIntColumnDefinition(string name, bool isNullable, int? defaultValue = null)
            : base(name, isNullable)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Gets the definition SQL of a <see cref="DbIntColumnDefinition"/>. This definition SQL will be added in a <see cref="ELROVAN.DataAccess.DbSchema.Actions.DbTableAddColumn"/> action
        /// </summary>
        /// <param name="dbType">The <see cref="ELROVAN.DataAccess.DbType"/> for which the definition SQL is defined</param>
        protected override string GetDefaultValueSql(ELROVAN.DataAccess.DbType dbType)
        {
            if (DefaultValue == null) return string.Empty;

            string continueDefaultValueStr = " DEFAULT {0} ";
            return string.Format(continueDefaultValueStr, DefaultValue.Value);
        }
        internal override string GetDataTypeSql(ELROVAN.DataAccess.DbType dbType)
        {
            return "  INT ";
        }
    }
}
