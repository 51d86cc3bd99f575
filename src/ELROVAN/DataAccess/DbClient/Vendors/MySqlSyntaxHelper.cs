using GalvoMex;
using System;
using System.Linq;
using System.Text;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    /// <summary>
    /// A class containing MySql SQL syntax.
    /// </summary>
    internal class MySqlSyntaxHelper : BaseSqlSyntaxHelper
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dbServerInfoProvider">The db server information.</param>
        public MySqlSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider)
            : base(dbServerInfoProvider)
        { }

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
        /// <remarks>
        /// The outputted string follows the following structure:
        /// SELECT
        ///     select
        /// FROM
        ///     from
        /// [WHERE
        ///     where]
        /// [GROUP BY] groupBy
        /// [ORDER BY]
        ///     orderBy
        /// LIMIT
        ///     top;
        /// </remarks>
        public override string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
        {
            string query = string.Empty;
            try
            {
                #region SQL string building
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("SELECT\r\n\t{0} \r\nFROM\r\n\t{1} \r\n", select, from));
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
                sb.Append(string.Format("LIMIT\r\n\t{0};", top));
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
        /// <remarks>
        /// The outputted string follow the following structure:
        /// DELETE FROM
        ///     from
        /// [WHERE
        ///     where]
        /// LIMIT
        ///     top;
        /// </remarks>
        public override string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null)
        {
            string query = string.Empty;
            try
            {
                #region SQL string building
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("DELETE FROM\r\n\t{0} \r\n", from));
                if (!string.IsNullOrEmpty(where))
                {
                    sb.Append(string.Format("WHERE\r\n\t{0} \r\n", where));
                }
                sb.Append(string.Format("LIMIT\r\n\t{0};", top));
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
        /// Returns a SQL select string.
        /// </summary>
        /// <param name="startingRecord">The number of the first record to select.</param>
        /// <param name="recordCount">The number of record to return.</param>
        /// <param name="select">The part of the select clause that defines what to selects.</param>
        /// <param name="from">The part of the select clause that defines where to select from.</param>
        /// <param name="where">The part of the select clause that defines the predicate.</param>
        /// <param name="orderBy">The part of the select clause that defines the order in which the result is returned.</param>
        /// <returns>A SQL select query string.</returns>
        /// <remarks>
        /// The outputted string contains the following structure:
        /// SELECT 
        /// 	select
        /// FROM 
        /// 	from 
        /// [WHERE 
        /// 	where]
        /// orderBy
        /// LIMIT startingRecord, recordCount
        /// </remarks>
        public override string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy)
        {
            string query = string.Empty;
            try
            {
                string limit;
                string whereClause;
                string select2;

                if (startingRecord < 1)
                {
                    startingRecord = 1;
                }
                if (recordCount <= 0)
                {
                    recordCount = 20;
                }
                startingRecord--;
                limit = $"LIMIT {startingRecord}, {recordCount}";

                if (!string.IsNullOrEmpty(where))
                {
                    whereClause = $"WHERE \r\n\t{where}";
                }
                else
                {
                    whereClause = "";
                }

                select2 = $"SELECT \r\n\t{select} \r\nFROM \r\n\t{from} \r\n{whereClause} \r\n";
                query = $"{select2} \r\n{orderBy} \r\n \r\n{limit}";
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
            return query;
        }

        /// <summary>
        /// Returns the SQL AND bitwise operator.
        /// </summary>
        /// <param name="part1">The flag for the left hand side.</param>
        /// <param name="part2">The flag for the right hand side.</param>
        /// <returns>The SQL AND bitwise operator.</returns>
        public override string BitAND(string part1, string part2)
        {
            return $"({part1} & {part2})";
        }

        /// <summary>
        /// Returns the SQL OR bitwise operator.
        /// </summary>
        /// <param name="part1">The flag for the left hand side.</param>
        /// <param name="part2">The flag for the right hand side.</param>
        /// <returns>The SQL OR bitwise operator.</returns>
        public override string BitOR(string part1, string part2)
        {
            return $"({part1} | {part2})";
        }

        /// <summary>
        /// Returns a SQL field convertion to INT.
        /// </summary>
        /// <param name="fieldname">The name of the field to be converted or the expression to be converted.</param>
        /// <returns>The SQL text to convert a field to INT.</returns>
        public override string ConvertToInt(string fieldname)
        {
            return $"cast({fieldname} as SIGNED)";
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

            return $"timestampdiff({ intervalTypeString}, {columnName}, UTC_TIMESTAMP()) {operatorString} {interval}";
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

            return $"date_add({columnName}, interval {interval} {intervalTypeString})";
        }

        /// <summary>
        /// Returns a SQL UTC datetime constant with alias to be consistent with the diff functions.
        /// </summary>
        /// <param name="columnName">The alias for the returned column.</param>
        /// <returns>The datefield that should be returned by the diff functions based on current UTC time.</returns>
        public override string UtcDateTime(string columnName)
        {
            return $"{CurrentUtcDateTimeFunction()} as {columnName}";
        }

        /// <summary>
        /// Returns a SQL for retrieving the current UTC Date/TIme
        /// </summary>
        /// <returns>Returns a string that represents the Current UTC Date/Time function</returns>
        public override string CurrentUtcDateTimeFunction()
        {
            return "UTC_TIMESTAMP()";
        }

        /// <summary>
        /// Return a SQL string to calculate the difference between two date fields.
        /// </summary>
        /// <param name="intervalType">The time interval to use for the date difference.</param>
        /// <param name="startDateColumnName">The database name of the start date column</param>
        /// <param name="endDateColumnName">The database name of the end date column.</param>
        /// <returns>Returns a SQL string to calculate the difference between two date fields.</returns>
        public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
        {
            string intervalString = IntervalTypeToString(intervalType);

            return $"timestampdiff({intervalString}, {startDateColumnName}, {endDateColumnName})";
        }

        /// <summary>
        /// MySQL names the units of timestampdiff and interval in the singular.
        /// </summary>
        protected override string IntervalTypeToString(DbIntervalType intervalType)
        {
            switch (intervalType)
            {
                case DbIntervalType.Minute:
                    return "MINUTE";
                case DbIntervalType.Hour:
                    return "HOUR";
                case DbIntervalType.Day:
                    return "DAY";
                case DbIntervalType.Month:
                    return "MONTH";
                default:
                    return "SECOND";
            }
        }

    }
}
