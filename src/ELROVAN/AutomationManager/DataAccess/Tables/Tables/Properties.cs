/*
 * Declares tblProperties, which stores one text value per variable GUID (uVariable) with optional
 * audit columns. sValue is NVARCHAR(MAX), so values have no declared length limit.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblProperties")]
	internal class Properties : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblProperties] \r\n                                        (\r\n                                            [uVariable] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sValue] NVARCHAR(MAX) NULL\r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NULL\r\n                                        ,   [dtPerformed] DATETIME NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// The single index uses the base class's ClusteredIndexName over uVariable, the
				// table's only NOT NULL column. The table has no uObjectUID column to key on.
				return new List<DbCreateTableIndex>(1)
				{
					new DbCreateTableIndex(TableName, ClusteredIndexName, "\r\n                                                [uVariable]\r\n                                        ")
				};
			}
		}
	}
}
