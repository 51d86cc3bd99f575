/*
 * Defines the job statistics history table. Its create statement holds the object, job and agent
 * lists being reported, counts for nine job states, and the report time and reporter. It also
 * declares three indexes and no later revisions. The key name, the key columns and the history
 * column list are exposed publicly as strings.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblJobStatsHistory")]
	internal class JobStatsHistory : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblJobStatsHistory] \r\n                                        (\r\n                                            [uObjects] NVARCHAR(512) NULL\r\n                                        ,   [uJobs] NVARCHAR(512) NULL\r\n                                        ,   [uAgents] NVARCHAR(512) NULL\r\n                                        ,   [nCreated] INT NOT NULL\r\n                                        ,   [nInitializing] INT NOT NULL\r\n                                        ,   [nRunning] INT NOT NULL\r\n                                        ,   [nCompleted] INT NOT NULL\r\n                                        ,   [nAborted] INT NOT NULL\r\n                                        ,   [nCancelled] INT NOT NULL\r\n                                        ,   [nFailed] INT NOT NULL\r\n                                        ,   [nExpired] INT NOT NULL\r\n                                        ,   [nPaused] INT NOT NULL     \r\n                                        ,   [dtReported] DATETIME NOT NULL    \r\n                                        ,   [uReportedBy] UNIQUEIDENTIFIER NOT NULL   \r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// This value is passed as the minimum level, not as the action's own level. That
				// constructor gives the base level 0 and sets MinimumDBLevel to 61 on each of the
				// three index actions.
				int revision = 61;
				// The key index is created with CREATE INDEX like the other two, for example
				// CREATE INDEX <table>_PK ON <table> ([dtReported], [uJobs]). Each index is
				// skipped when one of that name already exists on the table.
				return new List<DbCreateTableIndex>(3)
				{
					new DbCreateTableIndex(TableName, PrimaryKeyName, PrimaryKeyColumns, revision),
					new DbCreateTableIndex(TableName, "IX_JobStatsHistory_DTR", "dtReported", revision),
					new DbCreateTableIndex(TableName, "IX_JobStatsHistory_UProcess", "uJobs", revision)
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// The list is empty because the table has no column changes after its creation
				// statement.
				return new List<DbTableRevision>();
			}
		}

		public string PrimaryKeyName
		{
			get
			{
				// The key name follows the table name, so a table named tblJobStatsHistory gets
				// tblJobStatsHistory_PK.
				return TableName + "_PK";
			}
		}

		public string PrimaryKeyColumns
		{
			get
			{
				return "[dtReported], [uJobs]";
			}
		}

		public string HistoryColumns
		{
			get
			{
				// These are the same fourteen columns as the create statement, with dtReported
				// moved to the front.
				return "[dtReported], [uObjects], [uJobs], [uAgents], [nCreated], [nInitializing], [nRunning], [nCompleted], [nAborted], [nCancelled], [nFailed], [nExpired], [nPaused], [uReportedBy]";
			}
		}
	}
}
