using System;
using System.Text;
using ELROVAN.Common.DataAccess.DbClient.Interface;
using GalvoMex;
using ELROVAN.DataAccess;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
	/// <summary>
	/// Helps produce SQL syntax in MSSQL format
	/// </summary>
	internal class MsSqlSyntaxHelper : BaseSqlSyntaxHelper
	{
		#region Constructors

		public MsSqlSyntaxHelper(IDbServerInfoProvider dbServerInfoProvider)
			: base(dbServerInfoProvider)
		{ }

		#endregion

		#region Private Methods

		/// <summary>
		/// Some T-SQL features introduced by SQL 2005 cannot be used when our server is of an older version. Check the 
		/// server version here, so we can gracefully handle this issue.
		/// </summary>
		private bool IsSqlServerV2005OrHigher()
		{
			if (_SqlServerV2005OrHigher_DONOTUSEDIRECTLY.HasValue)   // We already checked SQL Server version; avoid the I/O hit of checking again.
				return _SqlServerV2005OrHigher_DONOTUSEDIRECTLY.Value;

			string serverVersion;
			if (!_dbServerInfoProvider.TryGetServerVersion(out serverVersion))
				return true;   // Tough to imagine how we'd be able to use SQL Server functionality but not get its version.

			var components = serverVersion.Split(".".ToCharArray(), 3);
			Array.Resize(ref components, 3);
			_SqlServerV2005OrHigher_DONOTUSEDIRECTLY = (int.Parse(components[0]) >= 9);
			return _SqlServerV2005OrHigher_DONOTUSEDIRECTLY.Value;
		}

		#endregion

		#region Public Properties

		private bool? _SqlServerV2005OrHigher_DONOTUSEDIRECTLY;

		#endregion

		#region Public Methods

		public override string DateAdd(string columnName, DbIntervalType intervalType, string interval)
		{
			var tIntervalType = IntervalTypeToString(intervalType);
			return String.Format("DATEADD({0}, {1}, {2})", tIntervalType, interval, columnName);
		}

		public override string UtcDateTime(string columnName)
		{
			return String.Format("DATEADD(second, DATEDIFF(second, GETDATE(), {0}), {1})", CurrentUtcDateTimeFunction(), columnName);
		}

		public override string CurrentUtcDateTimeFunction()
		{
			return "GETUTCDATE()";
		}

		public override string UTCDateDiff(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
		{
			var tIntervalType = IntervalTypeToString(intervalType);
			var tOperatorType = OperatorTypeToString(operatorType);
			return String.Format("DATEDIFF({0}, {1}, GETUTCDATE()) {2} {3}", tIntervalType, columnName, tOperatorType, interval);
		}

		public override string TopSelect(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
		{
			var rtn = string.Empty;

			try
			{
				var cmdString = new StringBuilder();

				// SELECT [DISTINCT] TOP number [PERCENT] [ {column_name | expression} ] [ ,...n ]

				cmdString.Append(String.Format("SELECT TOP {0} {1} FROM {2}", top, select, from));
				if (!String.IsNullOrEmpty(where))
				{
					cmdString.Append(String.Format(" WHERE {0}", where));
				}
				if (!String.IsNullOrEmpty(groupBy))
				{
					cmdString.Append(String.Format(" GROUP BY {0}", groupBy));
				}
				if (!String.IsNullOrEmpty(orderBy))
				{
					cmdString.Append(String.Format(" ORDER BY {0}", orderBy));
				}


				rtn = cmdString.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return rtn;
		}

		public override string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null)
		{
			var rtn = string.Empty;

			try
			{
				var cmdString = new StringBuilder();

				if (IsSqlServerV2005OrHigher())  // SQL Server 2005 or higher
				{
					cmdString.Append(String.Format("DELETE TOP ({0}) FROM {1}", top, from));
					if (!String.IsNullOrEmpty(where))
					{
						cmdString.Append(String.Format(" WHERE {0}", where));
					}
				}
				else  // SQL Server 7; must embed a multi-column subquery inside a simple IN expression.
				{
					cmdString.Append(String.Format("DELETE {0} FROM {0} INNER JOIN ({1}) AS topRows ON ", from, TopSelect(top, String.Join(", ", primaryKeyColumnNames), from, where)));

					int i;
					for (i = 0; i < primaryKeyColumnNames.Length; i++)
					{
						if (i > 0)
							cmdString.Append(" AND ");

						cmdString.Append(String.Format("topRows.{1} = {0}.{1}", from, primaryKeyColumnNames[i]));
					}
				}

				rtn = cmdString.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return rtn;
		}

		public override string Limit(int startingRecord, int recordCount, string select, string from, string where, string orderBy)
		{
			var rtn = string.Empty;

			try 
			{
				var cmdString = new StringBuilder();

				if (startingRecord < 1)
				{
					startingRecord = 1;
				}
				if (recordCount <= 0)
				{
					recordCount = 20;
				}
				if (IsSqlServerV2005OrHigher())
				{
					cmdString.Append(String.Format("SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS rn, {1} FROM {2}", orderBy, select, from));
					if (!String.IsNullOrEmpty(where))
					{
						cmdString.Append(String.Format(" WHERE {0}", where));
					}

					cmdString.Append(") AS innerTableById");
					cmdString.Append(String.Format(" WHERE rn >= {0} AND rn <= {1}", startingRecord, startingRecord + recordCount - 1));
				}
				else
				{
					var orderByFlipped = FlipOrderBy(orderBy);
					var innerTopSelect = TopSelect(startingRecord + recordCount - 1, "*", from, where, orderBy, null);
					var outerTopSelect = TopSelect(recordCount, "*", String.Format("({0}) AS innerTable", innerTopSelect), null, orderByFlipped, null);
					cmdString.Append(String.Format("SELECT {0} FROM ({1}) AS outerTable ORDER BY {2}", select, outerTopSelect, orderBy));
				}

				rtn = cmdString.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
			return rtn;
		}

		public override String BitAND(String part1, String part2)
		{
			return String.Format("({0} & {1})", part1, part2);
		}

		public override String BitOR(String part1, String part2)
		{
			return String.Format("({0} | {1})", part1, part2);
		}

		public override String ConvertToInt(string fieldname)
		{
			return String.Format("CAST({0} AS INT)", fieldname);
		}

		public override String RowLock()
		{
			return "WITH (ROWLOCK, UPDLOCK)";
		}

		#endregion

		#region Private Static Helpers
		/// <summary>
		/// Prior to SQL 2005, we cannot use TOP X x in a sub select to obtain the "X" records beyond a certain point.
		/// However, we can use the same functionality in a sub select with the sorting criteria reversed, and then
		/// flip the sub-sub select. So sort order by "DateCreated ASC" gets converted to "DateCreated DESC" in the
		/// "TOP next-X-records..." part, and the outer-most select expression has "DateCreated ASC" to resurface 
		/// the X records in the proper sort order for us.
		/// </summary>
		private static string FlipOrderBy(string orderBy)
		{
			var rtn = string.Empty;

			try
			{
				var sortOrders = orderBy.Split(',');
				for (var i = 0; i < sortOrders.Length; i++)
				{
					string sortOrder = sortOrders[i].Trim();
					if (sortOrder.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
					{
						sortOrder = String.Format("{0} {1}", sortOrder.Substring(0, (sortOrder.Length - 4)), "DESC");
					}
					else if (sortOrder.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase))
					{
						sortOrder = String.Format("{0} {1}", sortOrder.Substring(0, (sortOrder.Length - 5)), "ASC");
					}
					else
					{
						sortOrder = String.Format("{0} {1}", sortOrder, "DESC");
					}

					sortOrders[i] = sortOrder;
				}

				rtn = String.Join(", ", sortOrders);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return rtn;
		}

		#endregion

		public override string DateDiff(DbIntervalType intervalType, string startDateColumnName, string endDateColumnName)
		{
			string intervalTypeString = IntervalTypeToString(intervalType);

			return String.Format("DATEDIFF({0}, {1}, {2})", intervalTypeString, startDateColumnName, endDateColumnName);
		}
	}
}
