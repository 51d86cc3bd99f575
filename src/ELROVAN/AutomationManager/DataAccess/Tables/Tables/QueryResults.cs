/*
 * Declares tblQueryResults, which holds XML result data (sData) per query. A row may also name a
 * target by GUID (uTarget) and by name (sTarget), plus a container. The table has a clustered
 * index on uObjectUID, secondary indexes on uTarget, dLoaded and uQuery, and two revision entries
 * for older tables.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblQueryResults")]
	internal class QueryResults : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblQueryResults] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL \r\n                                        ,   [dLoaded] DATETIME NOT NULL\r\n                                        ,   [sData] XML NULL \r\n\r\n                                        ,   [uQuery] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uTarget] UNIQUEIDENTIFIER NULL\r\n                                        ,   [sTarget] NVARCHAR(256) NULL\r\n                                        ,   [sContainer] NVARCHAR(512) NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// The uQuery index listed here also appears as the revision tagged 24 with the
				// same name and column text. This keeps the definition used for new tables
				// matching the one the revision describes.
				return new List<DbCreateTableIndex>(4)
				{
					new DbCreateTableIndex(TableName, ClusteredIndexName, "\r\n                                                [uObjectUID]\r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblQueryResults_uTarget", "\r\n                                                [uTarget] \r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblQueryResults_dLoaded", "\r\n                                                [dLoaded] \r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblQueryResults_uQuery", "\r\n                                                [uQuery] \r\n                                        ")
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				List<DbTableRevision> revisions = new List<DbTableRevision>(2);
				revisions.Add(new DbAddTableColumn(21, TableName, "", ""));
				// This column text must stay identical to the IX_tblQueryResults_uQuery entry in
				// GetTableIndexesSql, so that both places describe one index.
				revisions.Add(new DbCreateTableIndex(24, TableName, "IX_tblQueryResults_uQuery", "\r\n                                                [uQuery] \r\n                                        "));
				return revisions;
			}
		}
	}
}
