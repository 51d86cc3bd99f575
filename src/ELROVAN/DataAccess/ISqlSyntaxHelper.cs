/*
 * Declares two contracts: one reports the version of the connected database server, and one
 * returns the SQL text fragments whose syntax differs by vendor. These fragments cover row-limited
 * selects and deletes, paging, bit operations and date arithmetic.
 */
using GalvoMex;

namespace ELROVAN.DataAccess
{
    /// <summary>
    /// Tells the version of the database server a client is connected to.
    /// </summary>
    public interface IDbServerInfoProvider
    {
        /// <summary>
        /// The version comes back through the out parameter, and success or failure through the
        /// returned Result.
        /// </summary>
        Result TryGetServerVersion(out string serverVersion);
    }

    /// <summary>
    /// Builds the SQL fragments that differ between the database vendors.
    /// </summary>
    public interface ISqlSyntaxHelper
    {
        string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null);
        /// <summary>
        /// Deletes at most top rows from the table. A separate overload takes a single key column
        /// name.
        /// </summary>
        string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null);
        string TopDelete(int top, string from, string primaryKeyColumnName, string where = null);
        string GetTopSql(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null);
        /// <summary>
        /// Returns one page of recordCount rows starting at startingRecord. Unlike TopSelect, where
        /// and orderBy have no defaults here.
        /// </summary>
        string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy);
        string BitOR(string part1, string part2);
        string BitAND(string part1, string part2);
        string ConvertToInt(string fieldname);
        string RowLock();
        string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType);
        string UTCDateDiff(string columnName, DbOperatorType operatorType, int interval, DbIntervalType intervalType);
        string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName);
        string DateAdd(string columnName, DbIntervalType intervalType, string interval);
        string DateAdd(string columnName, DbIntervalType intervalType, int interval);
        string UtcDateTime(string columnName);
        string CurrentUtcDateTimeFunction();
    }
}
