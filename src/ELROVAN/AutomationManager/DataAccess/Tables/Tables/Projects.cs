/*
 * Declares tblProjects: a create statement in which only uObjectUID is NOT NULL, and a revision
 * list that extends older tables with audit, project, monitoring-group and component columns.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblProjects")]
	internal class Projects : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblProjects] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n\r\n                                        ,   [bConnectedMode] BIT NULL\r\n                                        ,   [sContainer] NVARCHAR(256) NULL\r\n                                        ,   [sBaseFolder] NVARCHAR(512) NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// Tags 11, 26 and 59 add columns by name and type. The entry tagged 39 carries
				// DbType.MYSQL and adds the primary key on uObjectUID through a raw ALTER TABLE
				// instead of an index entry.
				return new List<DbTableRevision>(5)
				{
					new DbAddTableColumn(11, TableName, "uPerformedBy", "UNIQUEIDENTIFIER NULL"),
					new DbAddTableColumn(26, TableName, "sProject", "NVARCHAR(256) NULL"),
					new DbChangeTable(39, TableName, "ALTER TABLE [tblProjects] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL),
					new DbAddTableColumn(59, TableName, "uMonitoringGroup", "UNIQUEIDENTIFIER NULL"),
					new DbAddTableColumn(59, TableName, "uComponent", "")
				};
			}
		}
	}
}
