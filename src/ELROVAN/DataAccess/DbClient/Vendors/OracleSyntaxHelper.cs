using GalvoMex;
using System;
using System.Linq;
using System.Text;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    /// <summary>
    /// A class containing Oracle SQL syntax.
    /// </summary>
    internal class OracleSyntaxHelper : BaseSqlSyntaxHelper
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dbServerInfoProvider">The db server information.</param>
        public OracleSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider)
            : base(dbServerInfoProvider)
        {
        }


        /// <summary>
        /// Returns a SQL string to build a top Select statement.
        /// </summary>
        /// <param name="top">The number of records to select.</param>
        /// <param name="select">The part of the select statement that indicate what to select.</param>
        /// <param name="from">Thr part of the select statement that indicates from which tables to select from.</param>
        /// <param name="where">Thr part of the select statement that indicates with which predicate.</param>
        /// <param name="orderBy">The part of the select statement that indicates in which order the result is returned.</param>
        /// <param name="groupBy">The part of the select that defines if the resulted row are to be grouped.</param>
        /// <returns>A SQL select query string.</returns>
        public override string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
        {
            string query = string.Empty;
            try
            {
                #region SQL String Builder
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("SELECT * FROM (\r\nSELECT\r\n\t{0} \r\nFROM\r\n\t{1} \r\n", select, from));
                if (!string.IsNullOrEmpty(where))
                {
                    sb.Append(string.Format("WHERE\r\n\t{0} \r\n", where));
                }
                if (!string.IsNullOrEmpty(groupBy))
                {
                    sb.Append(string.Format("GROUP BY \r\n\t{0} \r\n", groupBy));
                }
                if (!string.IsNullOrEmpty(orderBy))
                {
                    sb.Append(string.Format("ORDER BY\r\n\t{0} \r\n", orderBy));
                }
                sb.Append(string.Format(") WHERE ROWNUM <= {0}", top));
                #endregion
                query = sb.ToString();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }

            return query;
        }

        /// <summary>
        /// Returns a SQL string with a number of records to delete.
        /// </summary>
        /// <param name="top">The number of records to delete.</param>
        /// <param name="from">The part of the delete clause that defines which table to delete records from.</param>
        /// <param name="primaryKeyColumnNames">The column names that represents the primary key.</param>
        /// <param name="where">The part of the delete clause that defines the predicate.</param>
        /// <returns>A delete SQL query string.</returns>
        public override string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null)
        {
            string query = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("DELETE FROM {0} WHERE ROWID IN (SELECT S.RID FROM (\r\nSELECT \r\nT.ROWID RID \r\nFROM \r\n\t{0} T\r\n", from));
                if (!string.IsNullOrEmpty(where))
                {
                    sb.Append(string.Format("WHERE\r\n\t{0} \r\n", where));
                }
                sb.Append(string.Format(" \r\n)S WHERE ROWNUM <=\r\n\t{0}\r\n)", top));
                query = sb.ToString();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }

            return query;
        }

        /// <summary>
        /// Returns a SQL select string.
        /// </summary>
        /// <param name="startingRecord">The number of the first record to select.</param>
        /// <param name="recordCount">The number of record to return.</param>
        /// <param name="select">The part of the select clause that defines what to selects.</param>
        /// <param name="from">The part of the select clause that defines where to select from.</param>
        /// <param name="where">The part of the select clause that defines the predicate.</param>
        /// <param name="orderBy">The part of the select clause that defines the order in which the result is returned.</param>
        /// <returns>A SQL select query string.</returns>
        public override string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy)
        {
            string query = string.Empty;
            try
            {
                if (startingRecord < 1)
                {
                    startingRecord = 1;
                }
                if (recordCount <= 0)
                {
                    recordCount = 20;
                }
                string rowNumberField = string.Format("rn >= {0} and rn <= {1}", startingRecord, startingRecord + recordCount - 1);
                string whereClause = "";
                if (!string.IsNullOrEmpty(where))
                {
                    whereClause = string.Format("where {0}", where);
                }
                string resultSet = string.Format("Select {0} from {1} {2} {3}", select, from, whereClause, orderBy);

                query = string.Format("select * from (select ROWNUM AS rn, rst.* from ({0}) rst) WHERE {1}", resultSet, rowNumberField);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return query;
        }

        /// <summary>
        /// Returns the SQL AND bitwise operator
        /// </summary>
        /// <param name="part1">The flag for the left hand side.</param>
        /// <param name="part2">The flag for the right hand side.</param>
        /// <returns>The SQL AND bitwise operator.</returns>
        public override string BitAND(string part1, string part2)
        {
            return string.Format("bitand({0},{1})", part1, part2);
        }

        /// <summary>
        /// Returns the SQL OR bitwise operator
        /// </summary>
        /// <param name="part1">The flag for the left hand side.</param>
        /// <param name="part2">The flag for the right hand side.</param>
        /// <returns>The SQL OR bitwise operator.</returns>
        public override string BitOR(string part1, string part2)
        {
            return string.Format("bitor({0},{1})", part1, part2);
        }

        /// <summary>
        /// Returns the string for altering the date/time string based on a column and an offset related to a particular interval.
        /// </summary>
        /// <param name="columnName">The column to use for the date/time.</param>
        /// <param name="intervalType">The time interval to use.</param>
        /// <param name="interval">The date/time offset based on the interval.</param>
        /// <returns>A string containing altered date/time.</returns>

        public override string DateAdd(string columnName, DbIntervalType intervalType, string interval)
        {
            string intervalTypeString = IntervalTypeToString(intervalType);
            switch (intervalType)
            {
                case DbIntervalType.Second:
                case DbIntervalType.Minute:
                case DbIntervalType.Hour:
                case DbIntervalType.Day:
                    return string.Format(" {0} + (interval '{1}' {2}) ", columnName, interval, intervalTypeString);
                case DbIntervalType.Month:
                    return string.Format(" add_months({0}, {1}) ", columnName, interval, intervalTypeString);
                default:
                    throw new NotImplementedException(string.Format("DateAdd interval '{0}' are not implemented", intervalType));
            }
        }

        /// <summary>
        /// Returns a SQL field convertion to INT.
        /// </summary>
        /// <param name="fieldname">The name of the field to be converted or the expression to be converted.</param>
        /// <returns>The SQL text to convert a field to INT.</returns>
        public override string ConvertToInt(string fieldname)
        {
            return string.Format("Cast({0} as int)", fieldname);
        }

        /// <summary>
        /// Returns a SQL row lock string.
        /// </summary>
        /// <returns>A SQL row lock string.</returns>
        public override string RowLock()
        {
            return "FOR UPDATE";
        }


        /// <summary>
        /// Returns a comparison for UTC dates.
        /// </summary>
        /// <param name="columnName">The column to check against.</param>
        /// <param name="operatorType">The comparison operator to use.</param>
        /// <param name="interval">The interval to check against.</param>
        /// <param name="intervalType">The type of the interval.</param>
        /// <returns>A string containing the UTC date comparison.</returns>
        public override string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
        {
            string intervalTypeString = IntervalTypeToString(intervalType);
            string operatorString = OperatorTypeToString(operatorType);

            return $"(sys_extract_utc(systimestamp) - {columnName}) {operatorString} interval '{interval}' {intervalTypeString}";
        }

        /// <summary>
        /// Returns a SQL UTC datetime constant with alias to be consistent with the diff functions.
        /// </summary>
        /// <param name="columnName">The alias for the returned column.</param>
        /// <returns>The datefield that should be returned by the diff functions based on current UTC time.</returns>
        public override string UtcDateTime(string columnName)
        {
            return $"{CurrentUtcDateTimeFunction()} as {columnName} from dual";
        }

        /// <summary>
        /// Returns a SQL for retrieving the current UTC Date/TIme
        /// </summary>
        /// <returns>Returns a string that represents the Current UTC Date/Time function</returns>
        public override string CurrentUtcDateTimeFunction()
        {
            return "sys_extract_utc(systimestamp)";
        }

        public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
        {
            switch (intervalType)
            {
                case DbIntervalType.Month:
                    return string.Format("trunc(months_between({1}, {0}))", startDateColumnName, endDateColumnName);
                case DbIntervalType.Day:
                    return string.Format("trunc(cast({1} as date) - cast({0} as date))", startDateColumnName, endDateColumnName);
                case DbIntervalType.Hour:
                    return string.Format("trunc((cast({1} as date) - cast({0} as date)) * 24)", startDateColumnName, endDateColumnName);
                case DbIntervalType.Minute:
                    return string.Format("trunc((cast({1} as date) - cast({0} as date)) * 1440)", startDateColumnName, endDateColumnName);
                default:
                    return string.Format("trunc((cast({1} as date) - cast({0} as date)) * 86400)", startDateColumnName, endDateColumnName);
            }
        }


    }
}
