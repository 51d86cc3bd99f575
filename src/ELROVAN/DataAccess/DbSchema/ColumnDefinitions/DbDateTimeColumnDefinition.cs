/*
 * Describes a date/time column: DB2 and Oracle get timestamp and every other database type gets
 * datetime. It stores the UseZeroDefaultDate flag given at construction.
 */
namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    public partial class DbDateTimeColumnDefinition : DbColumnDefinition
    {
        public bool UseZeroDefaultDate { get; private set; }

        public DbDateTimeColumnDefinition(string name, bool isNullable, bool useZeroDefaultDate = false)
            : base(name, isNullable)
        {
            this.UseZeroDefaultDate = useZeroDefaultDate;
        }

        internal override string GetDataTypeSql(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.DB2:
                case DbType.ORACLE:
                    return "timestamp";
            }
            return "datetime";
        }
    }
}
