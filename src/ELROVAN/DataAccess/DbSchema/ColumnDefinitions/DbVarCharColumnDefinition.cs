namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    /// <summary>
    /// Defines a dataaccess database table column of type 'varchar'
    /// </summary>
    public class DbVarCharColumnDefinition : DbColumnDefinition
    {
        /// <summary>
        /// The default value for the definition
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        /// The lenght of the column.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbVarCharColumnDefinition"/>
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="length">The lenght of the column. This is used to define the max lenght of strings that this column can hold</param>
        /// <param name="isNullable">Control nullable elements. If it is false this column will have 'NOT NULL'. and Also Definition will be updted as 'ALTER TABLE []ALTER COLUMN [] </param>
        /// <param name="defaultValue">The default value of the column</param>
        public DbVarCharColumnDefinition(string name, int length, bool isNullable, string defaultValue = null)
            : base(name, isNullable)
        {
            Length = length;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Gets the definition SQL of a <see cref="DbVarCharColumnDefinition"/>. This definition SQL will be added in a <see cref="ELROVAN.DataAccess.DbSchema.Actions.DbTableAddColumn"/> action
        /// </summary>
        /// <param name="dbType">The <see cref="ELROVAN.DataAccess.DbType"/> for which the definition SQL is defined</param>
        protected override string GetDefaultValueSql(ELROVAN.DataAccess.DbType dbType)
        {
            if (DefaultValue != null)
            {
                string continueDefaultValueStr = " DEFAULT '{0}' ";
                return string.Format(continueDefaultValueStr, DefaultValue);
            }
            return string.Empty;
        }

        internal override string GetDataTypeSql(ELROVAN.DataAccess.DbType dbType)
        {
            if (dbType == DbType.ORACLE)
            {
                return string.Format(" VARCHAR2({0}) ", Length);
            }
            return string.Format(" VARCHAR({0}) ", Length);
        }
    }
}
