/*
 * Declares tblQueryImages, where each row is identified by uObjectUID and records a query GUID
 * (uQuery) with the time it was loaded (dLoaded). It comes with three indexes.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblQueryImages")]
	internal class QueryImages : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblQueryImages] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL \r\n                                        ,   [dLoaded] DATETIME NOT NULL\r\n                                        \r\n                                        ,   [uQuery] UNIQUEIDENTIFIER NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// Besides the ClusteredIndexName index on uObjectUID, separate single-column
				// indexes on uQuery and dLoaded let rows be found by query or by load time. All
				// three indexed columns are NOT NULL in the create statement.
				return new List<DbCreateTableIndex>(3)
				{
					new DbCreateTableIndex(TableName, ClusteredIndexName, "\r\n                                                [uObjectUID]\r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblQueryImages_uQuery", "\r\n                                                [uQuery] \r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblQueryImages_dLoaded", "\r\n                                                [dLoaded] \r\n                                        ")
				};
			}
		}
	}
}
