/*
 * Defines the shared contract that each SQL dialect helper implements. Abstract builders return
 * SQL text fragments for paging, bit operations, casts, locking hints and date arithmetic. The
 * base class supplies overloads that turn int or single-key arguments into the abstract forms and
 * then forward to them, and GetTopSql passes its arguments unchanged to TopSelect. Derived helpers
 * call the protected enum-to-text mappers when they fill their templates, and they may replace the
 * interval mapping with dialect keywords.
 */
using System.Globalization;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    internal abstract class BaseSqlSyntaxHelper : ISqlSyntaxHelper
    {
        /// <summary>
        /// Set once by the constructor and never reassigned; derived dialects reach the server
        /// information provider through this field.
        /// </summary>
        protected readonly IDbServerInfoProvider _dbServerInfoProvider;
        #region Methods: Public

        public abstract string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null);

        public abstract string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null);

        /// <summary>
        /// Wraps the single key name in a one-element array, so each dialect only has to implement
        /// the array overload.
        /// </summary>
        public string TopDelete(int top, string from, string primaryKeyColumnName, string where = null)
        {
            return TopDelete(top, from, new[] { primaryKeyColumnName }, where);
        }

        public string GetTopSql(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
        {
            return TopSelect(top, select, from, where, orderBy, groupBy);
        }

        public abstract string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy);

        public abstract string BitOR(string part1, string part2);

        public abstract string BitAND(string part1, string part2);

        public abstract string ConvertToInt(string fieldname);

        public abstract string RowLock();

        public abstract string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval,
            DbIntervalType intervalType);

        public string UTCDateDiff(string columnName, DbOperatorType operatorType, int interval,
            DbIntervalType intervalType)
        {
            // Invariant culture keeps the number free of group separators and culture-specific
            // minus signs, so -5 is written as the ASCII text -5 inside the SQL.
            return UTCDateDiff(columnName, operatorType, interval.ToString(CultureInfo.InvariantCulture),
                intervalType);
        }

        public abstract string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName);

        public abstract string DateAdd(string columnName, DbIntervalType intervalType, string interval);

        public string DateAdd(string columnName, DbIntervalType intervalType, int interval)
        {
            return DateAdd(columnName, intervalType, interval.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Maps the comparison enum to its SQL operator. Any value other than GreaterThan or
        /// LessThan falls back to the GreaterThan text, so the result is always either &gt; or
        /// &lt;.
        /// </summary>
        protected string OperatorTypeToString(DbOperatorType operatorType)
        {
            switch (operatorType)
            {
                case (DbOperatorType.GreaterThan):
                    return ">";
                case (DbOperatorType.LessThan):
                    return "<";
                default:
                    return OperatorTypeToString(DbOperatorType.GreaterThan);
            }
        }

        public abstract string UtcDateTime(string columnName);

        /// <summary>
        /// Supplies lower-case plural interval names for dialects that do not override this
        /// mapping; an unlisted enum value maps to the Second text, seconds.
        /// </summary>
        protected virtual string IntervalTypeToString(DbIntervalType intervalType)
        {
            switch (intervalType)
            {
                case DbIntervalType.Second:
                    return "seconds";
                case DbIntervalType.Minute:
                    return "minutes";
                case DbIntervalType.Hour:
                    return "hours";
                case DbIntervalType.Day:
                    return "days";
                case DbIntervalType.Month:
                    return "months";
                default:
                    return IntervalTypeToString(DbIntervalType.Second);
            }
        }

        public abstract string CurrentUtcDateTimeFunction();

        #endregion

        #region Constructors

        protected BaseSqlSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider)
        {
            _dbServerInfoProvider = dbServerInfoProvider;
        }

        #endregion
    }
}
