/*
 * Describes the job history table, whose create statement declares a nonclustered primary key on
 * JobNum. It also defines three indexes, on Ended, Started and Status, each given the number 61.
 * The revision list is empty, so an update only runs defaults and reports zero scripts. The class
 * also exposes a key name, a key column and a plain column list as public strings.
 */
using System;
using System.Collections.Generic;

using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblJobsHistory")]
    class JobsHistory : DbTableBase
    {
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                /* copy of tblJobs */
                ([JobNum] [int] NOT NULL,
	            [Status] [int] NULL,
	            [Action] [int] NULL,
	            [TimeStamp] [datetime] NULL,
	            [CreatedBy] [nvarchar](100) NULL,
	            [CreatorNum] [int] NULL,
	            [RunUser] [nvarchar](100) NULL,
	            [RunAsLocalSystem] [int] NULL,
	            [Started] [datetime] NULL,
	            [Ended] [datetime] NULL,
                [DspNum] [int] NULL,
                [SessionID] [varchar](40) NULL,
	            [Dependencies] [nvarchar](1000) NULL,
	            [DepWait] [int] NULL,
	            [Param] [nvarchar](4000) NULL,
	            [Result] [nvarchar](4000) NULL,
	            [LogCompression] [varchar](10) NULL,
	            [UserNotification] [int] NULL,
	            [DataSent] [int] NULL,
	            [DataReceived] [int] NULL,
	            [WorkItemID] [int] NULL,
                [BiDependencies] [int] NULL,
                [BatchNumber] [int] NULL,
                [RefreshQuery] [int] NULL,
                [BundleID] [int] NULL,
                [EventId] [int] NULL,
                [EventDataId] [int] NULL,
                [TemplateProcess] [int] NOT NULL DEFAULT (0)
                /* new columns */
                PRIMARY KEY NONCLUSTERED ([JobNum] ASC))
            ");

        /// <summary>
        /// These indexes are built only by TryCreateIndexes, which skips any index whose
        /// MinimumDBLevel is above a nonzero current level.
        /// </summary>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            { new DbCreateTableIndex(TableName, "Ended", "Ended", 61) },
            { new DbCreateTableIndex(TableName, "Started", "Started", 61) },
            { new DbCreateTableIndex(TableName, "EventIndex", "Status", 61) },
        };

        /// <summary>
        /// An empty list rather than null, so the update loop runs no revisions and sends no update
        /// message.
        /// </summary>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
        };

        /// <summary>
        /// A fixed key name and key column, while the create statement itself leaves its primary
        /// key unnamed.
        /// </summary>
        public string PrimaryKeyName => "cadms4_jobshist_pk";
        public string PrimaryKeyColumns => "JobNum";
        /// <summary>
        /// Lists the same 28 columns in the same order as the create statement, with plain types
        /// and no NULL, DEFAULT or key clauses. A column added to the create statement must be
        /// added here as well to keep the two lists matched.
        /// </summary>
        public string HistoryColumns => @"
                JobNum int,
	            Status int,
	            Action int,
	            TimeStamp datetime,
	            CreatedBy nvarchar(100),
	            CreatorNum int,
	            RunUser nvarchar(100),
	            RunAsLocalSystem int,
	            Started datetime,
	            Ended datetime,
                DspNum int,
                SessionID varchar(40),
	            Dependencies nvarchar(1000),
	            DepWait int,
	            Param nvarchar(4000),
	            Result nvarchar(4000),
	            LogCompression varchar(10),
	            UserNotification int,
	            DataSent int,
	            DataReceived int,
	            WorkItemID int,
                BiDependencies int,
                BatchNumber int,
                RefreshQuery int,
                BundleID int,
                EventId int,
                EventDataId int,
                TemplateProcess int";
    }
}
