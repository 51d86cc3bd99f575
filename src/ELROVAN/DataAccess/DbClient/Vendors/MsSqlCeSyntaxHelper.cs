/*
 * Builds SQL fragments for SQL Server Compact, matching the Azure helper for TOP selection and
 * deletion, bit operators, casts, locking hints and date functions. Paging differs: Limit nests
 * two TopSelect calls, reverses the sort with FlipOrderBy for the inner trim, then restores the
 * caller's order. Because of this, Limit relies on TopSelect adding the ORDER BY keyword, and it
 * expects orderBy to be a plain column list.
 */
using System;
using System.Text;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    internal class MsSqlCeSyntaxHelper : BaseSqlSyntaxHelper
    {
        #region Methods - Public

        public MsSqlCeSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider) : base(dbServerInfoProvider) { }

        /// <summary>
        /// Uses the same clause order as the other dialects. Limit calls this with select * and no
        /// GROUP BY, so its output is also the building block for paging.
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
        /// Produces DELETE TOP (n) with an optional WHERE; without an ORDER BY, the server picks
        /// which matching rows are deleted.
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

        //Since there is no singular way of going back y records from a set z, we have to use a process of reversing the ordering,
        //going to y, and then reversing the ordering again, before finally selecting the record(s)
        public override string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy)
        {
            string strSql=String.Empty;
            try
            {

            StringBuilder sb = new StringBuilder();
                // A start below 1 becomes 1 and a non-positive count becomes 20.
                if (startingRecord < 1)
                    startingRecord = 1;

                if (recordCount <= 0)
                    recordCount = 20;

                // For example, with start 21, count 10 and orderBy Name, the inner query takes TOP
                // 30 by Name. The next query takes TOP 10 of those by Name DESC, which are rows 21
                // to 30 in reverse order, and the outer SELECT sorts them back by Name.
                string reverseOrderBy = FlipOrderBy(orderBy);
                string fromAtYthRecordSql = TopSelect(startingRecord + recordCount - 1, "*", from, where, orderBy);
                string lastXrecordSql = TopSelect(recordCount, "*", String.Format("({0}) AS A", fromAtYthRecordSql), null, reverseOrderBy);
                
                    // The original orderBy is used here, not the flipped one, so the page comes
                    // back in the caller's order. The derived tables are aliased A and B because a
                    // subquery in FROM needs a name.
                    sb.Append(string.Format("SELECT {0} FROM ({1}) AS B ORDER BY {2}", select, lastXrecordSql, orderBy));
                    strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return strSql;
        }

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

        public override string RowLock()
        {
            return "WITH (rowlock, UPDLOCK)";
        }

        /// <summary>
        /// Reverses each comma-separated sort term: Name ASC becomes Name DESC, Name DESC becomes
        /// Name ASC, and a bare Name becomes Name DESC because an omitted direction means
        /// ascending. Terms are trimmed and rejoined with commas and no spaces, so A, B DESC gives
        /// A DESC,B ASC.
        /// </summary>
        private static string FlipOrderBy(string orderBy)
        {
            string strSql= string.Empty;
            try
            {
                string[] orderBits = orderBy.Split(',');
                for(int i = 0; i <orderBits.Length; i++)
                {
                string orderBit = orderBits[i].Trim();
                // The suffix match ignores case. Substring drops the keyword plus the one
                // character before it, which is expected to be the separating space.
                if (orderBit.EndsWith("ASC", StringComparison.OrdinalIgnoreCase))
                    orderBit = String.Format("{0} {1}", orderBit.Substring(0, orderBit.Length - 4), "DESC");
                else
                {
                    if (orderBit.EndsWith("DESC", StringComparison.OrdinalIgnoreCase))
                        orderBit = String.Format("{0} {1}", orderBit.Substring(0, orderBit.Length - 5), "ASC");
                else
                    orderBit = String.Format("{0} {1}", orderBit, "DESC");
                }
                orderBits[i] = orderBit;
                }
                strSql = String.Join(",", orderBits);
            }
            catch (Exception ex)
            {
                // A null orderBy fails at Split and, if HandleException returns, yields an empty
                // string.
                ExceptionHandler.HandleException(ex);
            }
            return strSql;
        }

        /// <summary>
        /// Produces the same DATEDIFF comparison as the Azure helper, measured from the column to
        /// GETUTCDATE().
        /// </summary>
        public override string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            string operatorTypeString = OperatorTypeToString(operatorType);
            return string.Format("DATEDIFF({0}, {1}, GETUTCDATE()) {2} {3}", strIntervalType, columnName, operatorTypeString, interval);
        }

        /// <summary>
        /// Follows the DATEADD(part, amount, column) order; for example, Created, Day and 7 give
        /// DATEADD(days, 7, Created).
        /// </summary>
        public override string DateAdd(string columnName, DbIntervalType intervalType, string interval)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            return string.Format("DATEADD({0}, {1}, {2})", strIntervalType, interval, columnName);
        }

        /// <summary>
        /// The column is the DATEADD target, shifted by the gap between SYSDATETIME() and
        /// SYSDATETIMEOFFSET(), each measured in seconds from GETUTCDATE().
        /// </summary>
        public override string UtcDateTime(string columnName)
        {
            //set local time offset to utc doesn't work for azure/ce databases - so need to account for be the diff manually .
            return string.Format("(dateadd(second,convert(float(25), DATEDIFF(SECOND,{0},SYSDATETIME()))-DATEDIFF(SECOND,{0},SYSDATETIMEOFFSET()),{1}))", CurrentUtcDateTimeFunction(), columnName);
        }

        public override string CurrentUtcDateTimeFunction()
        {
            return "GETUTCDATE()";
        }

        /// <summary>
        /// Counts from start to end, so the result is positive when the end date is later.
        /// </summary>
        public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
        {
            string strIntervalType = IntervalTypeToString(intervalType);
            return string.Format("DATEDIFF({0}, {1}, {2})", strIntervalType, startDateColumnName, endDateColumnName);
        }
        #endregion
    }
}
