/*
 * Declares tblTeamJobs, which links teams to jobs and carries audit columns. It has a clustered
 * index on uObjectUID and one index each on uTeam and uJob.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblTeamJobs")]
	internal class TeamJobs : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblTeamJobs] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL \r\n                                        ,   [uTeam] UNIQUEIDENTIFIER NOT NULL        \r\n                                        ,   [uJob] UNIQUEIDENTIFIER NOT NULL         \r\n                                        \r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [dtPerformed] DATETIME NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// Separate single-column indexes let rows be found from either side of the
				// team-job link without a composite key.
				return new List<DbCreateTableIndex>(3)
				{
					new DbCreateTableIndex(TableName, ClusteredIndexName, "\r\n                                                [uObjectUID]\r\n                                        "),
					new DbCreateTableIndex(TableName, "IX_tblTeamJobs_uTeam", "\r\n                                                [uTeam]"),
					new DbCreateTableIndex(TableName, "IX_tblTeamJobs_uJob", "\r\n                                                [uJob]")
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				List<DbTableRevision> revisions = new List<DbTableRevision>(1);
				// Only the uJob index has a revision entry. Its column text matches
				// GetTableIndexesSql exactly, so both places describe one IX_tblTeamJobs_uJob
				// definition.
				revisions.Add(new DbCreateTableIndex(24, TableName, "IX_tblTeamJobs_uJob", "\r\n                                                [uJob]"));
				return revisions;
			}
		}
	}
}
