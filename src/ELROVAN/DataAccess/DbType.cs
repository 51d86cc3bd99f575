namespace ELROVAN.DataAccess
{
    /// <summary>
    /// The database vendors a datastore can run on. The names are stored in the registry (DBType).
    /// </summary>
    public enum DbType
    {
        MSSQL = 0,
        MYSQL = 1,
        DB2 = 2,
        ORACLE = 3,
        MSSQLCE = 4,
        MSSQLAZURE = 5
    }

    /// <summary>
    /// How a database file grows: by a number of megabytes or by a percentage of its size.
    /// </summary>
    public enum DatabaseFileGrowType
    {
        MB = 0,
        Percentage = 1
    }

    /// <summary>
    /// The maximum size of a new database; the value is the size in MB.
    /// </summary>
    public enum MaxDatabaseSize
    {
        UpTo1GB = 1024,
        UpTo10GB = 10240
    }

    /// <summary>
    /// Time units of the date functions of <see cref="ISqlSyntaxHelper"/>.
    /// </summary>
    public enum DbIntervalType
    {
        Second,
        Minute,
        Hour,
        Day,
        Month
    }

    /// <summary>
    /// Comparison operators of the date difference functions of <see cref="ISqlSyntaxHelper"/>.
    /// </summary>
    public enum DbOperatorType
    {
        GreaterThan,
        LessThan
    }

    /// <summary>
    /// The state of the transaction of a database client.
    /// </summary>
    public enum DbTransactionState
    {
        None,
        Pending,
        Committed,
        RolledBack
    }

    /// <summary>
    /// How a pending transaction ends.
    /// </summary>
    public enum TransactionOutcome
    {
        Commit,
        Rollback
    }
}
