/*
 * Declares the schema of tblProjectModules through the DbTableBase overrides: a create statement,
 * one index keyed on uObjectUID, and revisions that bring older tables to the current shape. Each
 * row ties a project GUID to a category GUID, together with a container, a base folder, and who
 * performed the change and when.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblProjectModules")]
	internal class ProjectModules : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblProjectModules] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uProjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uCategory] UNIQUEIDENTIFIER NOT NULL\r\n                                        \r\n                                        ,   [sCategoryName] NVARCHAR(256) NULL\r\n                                        ,   [sContainer] NVARCHAR(256) NOT NULL\r\n                                        ,   [sBaseFolder] NVARCHAR(256) NOT NULL\r\n\r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [dtPerformed] DATETIME NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// The index name PK_tblProjectModules is written out here instead of using
				// ClusteredIndexName as several sibling tables do.
				return new List<DbCreateTableIndex>(1)
				{
					new DbCreateTableIndex(TableName, "PK_tblProjectModules", "\r\n                                                [uObjectUID]\r\n                                        ")
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// Keep the two entries tagged 7 in this order. The first adds uCategory as
				// nullable, because the column must exist before the UPDATE can fill it. The
				// UPDATE then copies each row's uObjectUID into uCategory, so no row is left NULL.
				// The DbType.MYSQL entry at 39 then sets the column to NOT NULL, which the
				// database refuses while any NULL remains.
				return new List<DbTableRevision>(3)
				{
					new DbChangeTable(7, TableName, "ALTER TABLE [tblProjectModules] ADD [uCategory] UNIQUEIDENTIFIER NULL"),
					new DbChangeTable(7, TableName, "UPDATE tblProjectModules SET uCategory = uObjectUID"),
					new DbChangeTable(39, TableName, "ALTER TABLE [tblProjectModules] MODIFY [uCategory] UNIQUEIDENTIFIER NOT NULL", DbType.MYSQL)
				};
			}
		}
	}
}
