/*
 * Declares tblTeamAgents, a link table that pairs a team GUID with an agent GUID. It has a
 * clustered index on uObjectUID, a composite index over team and agent, and revisions for older
 * tables.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblTeamAgents")]
	internal class TeamAgents : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblTeamAgents] \r\n                                        (\r\n \t\t\t\t\t                    [uObjectUID] UNIQUEIDENTIFIER NOT NULL  \r\n                                        ,   [uTeam] UNIQUEIDENTIFIER NOT NULL        \r\n                                        ,   [uAgent] UNIQUEIDENTIFIER NOT NULL       \r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// IX_tblTeamAgents lists uTeam before uAgent, so it serves lookups by team alone
				// as well as by team and agent together.
				return new List<DbCreateTableIndex>(2)
				{
					new DbCreateTableIndex(TableName, ClusteredIndexName, "\r\n                                                [uObjectUID]\r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblTeamAgents", "\r\n                                                [uTeam], \r\n                                                [uAgent]\r\n                                        ")
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// bIsDeleted is added at 27 as NOT NULL DEFAULT 0, so existing rows receive 0 and
				// the column can be added to a populated table. The index entry at 24 repeats the
				// one in GetTableIndexesSql.
				return new List<DbTableRevision>(4)
				{
					new DbCreateTableIndex(24, TableName, "IX_tblTeamAgents", "\r\n                                                [uTeam], \r\n                                                [uAgent]\r\n                                        "),
					new DbAddTableColumn(27, TableName, "bIsDeleted", "BIT NOT NULL DEFAULT 0"),
					new DbChangeTable(39, TableName, "ALTER TABLE [tblTeamAgents] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL),
					new DbAddTableColumn(40, TableName, "", "")
				};
			}
		}
	}
}
