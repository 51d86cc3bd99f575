/*
 * Builds DB2-dialect SQL text. Row limits go in a trailing FETCH FIRST clause, paging numbers rows
 * with ROWNUMBER(), and bit work uses the BITAND and BITOR functions. The interval enum passes
 * through two mappings: upper-case keywords for DateAdd's labeled durations, and integer codes for
 * the BITAND-based difference expressions.
 */
using System;
using System.Text;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    internal partial class DB2SyntaxHelper : BaseSqlSyntaxHelper
    {
        #region Methods - Public

        public DB2SyntaxHelper(IDbServerInfoProvider dbServerInfoProvider)
            : base(dbServerInfoProvider)
        {
        }

        /// <summary>
        /// Appends the optional clauses in SQL order (WHERE, GROUP BY, ORDER BY), each only when it
        /// is non-empty, and puts FETCH FIRST last. For example, top 5, select Id, from T and
        /// orderBy Id give SELECT Id FROM T ORDER BY Id FETCH FIRST 5 ROWS ONLY. If HandleException
        /// returns after a failure, the caller receives an empty string.
        /// </summary>
        public override string TopSelect(int top, string select, string from, string where = null,
            string orderBy = null, string groupBy = null)
        {
            string strSql = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(string.Format("SELECT {0} FROM {1}", select, from));

                if (!string.IsNullOrEmpty(where))
                    sb.Append(string.Format(" WHERE {0}", where));

                if (!string.IsNullOrEmpty(groupBy))
                    sb.Append(string.Format(" GROUP BY {0}", groupBy));

                if (!string.IsNullOrEmpty(orderBy))
                    sb.Append(string.Format(" ORDER BY {0}", orderBy));

                sb.Append(string.Format(" FETCH FIRST {0} ROWS ONLY", top));

                strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return strSql;
        }

        /// <summary>
        /// orderBy is placed as-is inside OVER(), so unlike in TopSelect it must carry its own
        /// ORDER BY keyword.
        /// </summary>
        public override string Limit(int startingRecord, int recordCount, string select, string from, string where,
            string orderBy)
        {
            string strSql = string.Empty;
            StringBuilder sb = new StringBuilder();

            // A start below 1 is raised to 1 and a non-positive count becomes 20, so start 0 with
            // count 0 turns into rows 1 to 20.
            if (startingRecord < 1)
                startingRecord = 1;

            if (recordCount <= 0)
                recordCount = 20;

            sb.AppendFormat(
                "SELECT ROWNUMBER() OVER({0}) AS rn, {1} FROM {2}", orderBy, select, from);

            if (!string.IsNullOrEmpty(where))
                sb.AppendFormat(" WHERE {0}", where);

            //SQL CE doesn't support constants so we can't pass the records in as direct ints. 
            //Therefore we may as well build the whole query dynamically here
            sb.Append(") AS innerTableById");
            // The window is inclusive at both ends: start 21 with count 10 gives rn >= 21 and rn
            // <= 30.
            sb.AppendFormat(" WHERE rn >= {0} and rn <= {1}", startingRecord, (startingRecord + recordCount - 1));
            return sb.ToString();
        }

        /// <summary>
        /// DB2 uses the BITAND and BITOR functions where the SQL Server helpers use the &amp; and |
        /// operators.
        /// </summary>
        public override string BitAND(string part1, string part2)
        {
            return string.Format("BITAND( {0} , {1} )", part1, part2);
        }

        public override string BitOR(string part1, string part2)
        {
            return string.Format("BITOR( {0} , {1} )", part1, part2);
        }

        public override string ConvertToInt(string fieldname)
        {
            return string.Format("cast({0} as integer)", fieldname);
        }

        /// <summary>
        /// Returns read-stability isolation with update locks kept, which is a query-level clause
        /// rather than a table hint.
        /// </summary>
        public override string RowLock()
        {
            return "FOR READ ONLY WITH RS USE AND KEEP UPDATE LOCKS";
        }

        /// <summary>
        /// Maps each interval to a fixed integer code used in the BITAND expressions below;
        /// unlisted values fall back to the Second code, 2.
        /// </summary>
        private int IntervalTypeToIntervalTypeValue(DbIntervalType intervalType)
        {
            switch (intervalType)
            {
                case (DbIntervalType.Second):
                    return 2;
                case (DbIntervalType.Minute):
                    return 4;
                case (DbIntervalType.Hour):
                    return 8;
                case (DbIntervalType.Day):
                    return 16;
                case (DbIntervalType.Month):
                    return 64;
                default:
                    return IntervalTypeToIntervalTypeValue(DbIntervalType.Second);
            }
        }

        /// <summary>
        /// Combines the interval code and the comparison text into a BITAND expression. For
        /// example, column Created, GreaterThan, interval 3 and Day give (BITAND(16,Created) &gt; 3
        /// AND BITAND(~16,Created)).
        /// </summary>
        public override string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
        {
            int iTypeValue = IntervalTypeToIntervalTypeValue(intervalType);
            string operatorTypeString = OperatorTypeToString(operatorType);
            return string.Format("(BITAND({0},{1}) {2} {3} AND BITAND(~{0},{1}))", iTypeValue, columnName, operatorTypeString, interval);
        }

        /// <summary>
        /// Upper-case keywords replace the base plural names because DateAdd places them after a
        /// number to form a DB2 labeled duration.
        /// </summary>
        protected override string IntervalTypeToString(DbIntervalType intervalType)
        {
            switch (intervalType)
            {
                case DbIntervalType.Second:
                    return "SECOND";
                case DbIntervalType.Minute:
                    return "MINUTE";
                case DbIntervalType.Hour:
                    return "HOUR";
                case DbIntervalType.Day:
                    return "DAY";
                case DbIntervalType.Month:
                    return "MONTH";
                default:
                    return IntervalTypeToString(intervalType);
            }
        }

        /// <summary>
        /// For example, column Created, Day and interval 7 give (Created + 7 DAY); the interval
        /// text is inserted unquoted.
        /// </summary>
        public override string DateAdd(string columnName, DbIntervalType intervalType, string interval)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            return string.Format("({0} + {1} {2})", columnName, interval, strIntervalType);
        }

        public override string UtcDateTime(string columnName)
        {
            return
                string.Format(
                    "(VALUES(CASE WHEN AGENT_LOCALTIMEZONEOFFSET IS NULL THEN {0} ELSE CAST(({0} - (DAY(AGENT_LOCALTIMEZONEOFFSET)*1000000 + HOUR(AGENT_LOCALTIMEZONEOFFSET)*10000 + MINUTE(AGENT_LOCALTIMEZONEOFFSET)*100 + SECOND(AGENT_LOCALTIMEZONEOFFSET)) / 1000000) AS date) END))",
                    CurrentUtcDateTimeFunction(), columnName);
        }

        public override string CurrentUtcDateTimeFunction()
        {
            return "CURRENT_TIMESTAMP"; //must be server in utc 
        }

        /// <summary>
        /// The end column comes before the start, so the expression is end minus start: Day with
        /// start S and end E gives (BITAND(16, E) - BITAND(16, S)).
        /// </summary>
        public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
        {
            int iTypeValue = IntervalTypeToIntervalTypeValue(intervalType);
            return string.Format("(BITAND({0}, {1}) - BITAND({0}, {2}))", iTypeValue, endDateColumnName, startDateColumnName);
        }

        #endregion
    }
}
