using System;

namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    /// <summary>
    /// Defines a dataaccess database table column of type 'uniqueidentifier'
    /// </summary>
    public class DbUniqueIdentifierColumnDefinition : DbColumnDefinition
    {
        /// <summary>
        /// The default value for the definition
        /// </summary>
        public Guid? DefaultValue { get; private set; }

        /// <summary>
        /// Indicates if the column has a ROWGUIDCOL attribute.
        /// </summary>
        public bool IsRowGuid { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbUniqueIdentifierColumnDefinition"/>
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="isRowGuid">Control how a new datarow of this column will be inserted</param>
        /// <param name="isNullable">Control nullable elements. If it is false this column will have 'NOT NULL'. and Also Definition will be updted as 'ALTER TABLE []ALTER COLUMN [] </param>
        /// <param name="defaultValue">The default value of the column</param>
        public DbUniqueIdentifierColumnDefinition(string name, bool isRowGuid, bool isNullable, Guid? defaultValue = null)
            : base(name, isNullable)
        {
            IsRowGuid = isRowGuid;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Gets the definition SQL of a <see cref="DbUniqueIdentifierColumnDefinition"/>. This definition SQL will be added in a <see cref="ELROVAN.DataAccess.DbSchema.Actions.DbTableAddColumn"/> action
        /// </summary>
        /// <param name="dbType">The <see cref="ELROVAN.DataAccess.DbType"/> for which the definition SQL is defined</param>
        protected override string GetDefaultValueSql(ELROVAN.DataAccess.DbType dbType)
        {
            if (DefaultValue == null) return string.Empty;

            string continueDefaultValueStr = " DEFAULT '{0}' ";
            return string.Format(continueDefaultValueStr, DefaultValue);
        }

        internal override string GetDataTypeSql(ELROVAN.DataAccess.DbType dbType)
        {
            
            switch (dbType)
            {
                case ELROVAN.DataAccess.DbType.MYSQL:
                case ELROVAN.DataAccess.DbType.DB2:
                case ELROVAN.DataAccess.DbType.ORACLE:
                    return " CHAR(36) ";
                case ELROVAN.DataAccess.DbType.MSSQLAZURE:
                    return " NVARCHAR(36) ";
                default:
                    return string.Format(" UNIQUEIDENTIFIER {0} ", IsRowGuid ? "ROWGUIDCOL" : string.Empty);
            }
        }
    }
}
