/*
 * Builds T-SQL fragments for Azure SQL Database. Limits use TOP after SELECT or DELETE, paging
 * uses ROW_NUMBER windows, bit work uses the & and | operators, and date arithmetic uses DATEDIFF
 * and DATEADD with interval names from the base mapping. GETUTCDATE() serves as the current UTC
 * time, and column values are shifted to UTC by a seconds offset computed in SQL instead of a
 * server setting.
 */
using System;
using System.Text;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    internal class MsSqlAzureSyntaxHelper : BaseSqlSyntaxHelper
    {
        #region Methods - Public

        public MsSqlAzureSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider) : base(dbServerInfoProvider) { }

        /// <summary>
        /// TOP follows SELECT directly, and the optional WHERE, GROUP BY and ORDER BY are appended
        /// in that order when non-empty; for example, top 5, Id and T give SELECT TOP 5 Id FROM T.
        /// An empty string is returned if HandleException returns after a failure.
        /// </summary>
        public override string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
        {
            string strSql = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(string.Format("SELECT TOP {0} {1} FROM {2}", top, select, from));

                if (!string.IsNullOrEmpty(where))
                    sb.Append(string.Format(" WHERE {0}", where));
                
                if (!string.IsNullOrEmpty(groupBy))
                    sb.Append(string.Format(" GROUP BY {0}", groupBy));

                if (!string.IsNullOrEmpty(orderBy))
                    sb.Append(string.Format(" ORDER BY {0}", orderBy));

                strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return strSql;
        }

        /// <summary>
        /// The optional WHERE is the only filter. DELETE TOP takes no ORDER BY, so the server
        /// decides which qualifying rows are removed.
        /// </summary>
        public override string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null)
        {
            string strSql = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                //Wont add the unique ID to output due to 'Msg 336, Level 15, State 1, Line 2 The column alias "KeyUniqueIdentifier" is not allowed in the EXCEPT query.'
                sb.Append(string.Format("DELETE TOP ({0}) FROM {1}", top, from));
                if (!string.IsNullOrEmpty(where))
                    sb.Append(string.Format(" WHERE {0}", where));

                strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return strSql;
        }

        /// <summary>
        /// orderBy goes as-is into OVER(), so it must include the ORDER BY keyword; the row-number
        /// column rn is appended after the selected columns.
        /// </summary>
        public override string Limit(int startingRecord, int recordCount, string select, string from, string where,
            string orderBy)
        {
            string strSql = string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();
                // A start below 1 becomes 1 and a non-positive count becomes 20, which gives rows
                // 1 to 20 by default.
                if (startingRecord < 1)
                    startingRecord = 1;

                if (recordCount <= 0)
                    recordCount = 20;


                //Odd behaviour in that this sql seems to have issues without the before and after part supplied i,e this
                //line must always select before converting to 'rn'
                sb.Append(string.Format("SELECT {1}, ROW_NUMBER() OVER({0}) AS rn from {2}", orderBy, select, from));

                if (!string.IsNullOrEmpty(where))
                    sb.Append(string.Format(" WHERE {0}", where));

                sb.Append(") AS innerTableById");
                // Both bounds are inclusive: start 41 with count 20 keeps rn 41 through 60.
                sb.AppendFormat(" WHERE rn >= {0} and rn <= {1}", startingRecord, (startingRecord + recordCount - 1));
                strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return strSql;
        }

        /// <summary>
        /// The operands are joined with no surrounding parentheses, so a caller that mixes the
        /// result with other operators adds its own.
        /// </summary>
        public override string BitAND(string part1, string part2)
        {
            return string.Format("{0} & {1}", part1, part2);
        }

        public override string BitOR(string part1, string part2)
        {
            return string.Format("{0} | {1}", part1, part2);
        }

        public override string ConvertToInt(string fieldname)
        {
            return string.Format("CAST({0} AS INT)", fieldname);
        }

        /// <summary>
        /// Uses T-SQL table hints that lock at row granularity and take update locks, so the text
        /// is placed after a table name.
        /// </summary>
        public override string RowLock()
        {
            return "WITH (rowlock, UPDLOCK)";
        }

        /// <summary>
        /// Measures from the column to GETUTCDATE() and compares the result with the interval. For
        /// example, Created, LessThan, 30 and Minute give DATEDIFF(minutes, Created, GETUTCDATE())
        /// &lt; 30.
        /// </summary>
        public override string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            string operatorTypeString = OperatorTypeToString(operatorType);
            return string.Format("DATEDIFF({0}, {1}, GETUTCDATE()) {2} {3}", strIntervalType, columnName, operatorTypeString, interval);
        }

        public override string DateAdd(string columnName, DbIntervalType intervalType, string interval)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            return GetDateAddSql(columnName, strIntervalType, interval);
        }

        /// <summary>
        /// DATEADD takes the datepart first, then the amount, then the date, so the column goes
        /// last.
        /// </summary>
        private string GetDateAddSql(string columnName, string intervalType, string interval)
        {
            return string.Format("DATEADD({0}, {1}, {2})", intervalType, interval, columnName);
        }

        /// <summary>
        /// CurrentUtcDateTimeFunction fills both {0} slots, and the column is the DATEADD target.
        /// The seconds added are the DATEDIFF from GETUTCDATE() to SYSDATETIME() minus the DATEDIFF
        /// from GETUTCDATE() to SYSDATETIMEOFFSET().
        /// </summary>
        public override string UtcDateTime(string columnName)
        {
            //set local time offset to utc doesn't work for azure databases - so need to account for be the diff manually .
            return string.Format("(dateadd(second,convert(float(25), DATEDIFF(SECOND,{0},SYSDATETIME()))-DATEDIFF(SECOND,{0},SYSDATETIMEOFFSET()),{1}))", CurrentUtcDateTimeFunction(), columnName);
        }

        public override string CurrentUtcDateTimeFunction()
        {
            return "GETUTCDATE()";
        }

        /// <summary>
        /// The start comes before the end, so a later end gives a positive count; for example, Day,
        /// S and E give DATEDIFF(days, S, E).
        /// </summary>
        public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            return string.Format("DATEDIFF({0}, {1}, {2})", strIntervalType, startDateColumnName, endDateColumnName);
        }
        #endregion
    }
}
