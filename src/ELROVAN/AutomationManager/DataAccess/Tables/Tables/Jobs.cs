/*
 * Defines the job table. Its create statement has an identity JobNum, and it declares indexes on
 * Status, Action and DspNum. Its revisions add event columns and TemplateProcess at level 31, an
 * event index at level 32, and a MySQL-only widening of Param and Result at level 39.
 * TrySetDefaults can issue a second create statement for a column that needs a NOT NULL default,
 * but only while its flag is set. The key and history column names are exposed as strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;


namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblJobs")]
    class Jobs : DbTableBase
    {
        /// <summary>
        /// Only TrySetDefaults reads this flag. While it is false, that method reports success and
        /// sends nothing to the database.
        /// </summary>
        private bool _setDefaultValuesSeparately;


        /// <summary>
        /// The text is only the parenthesised column list, and the table name is given to
        /// DbCreateTable separately. Status and Action default to 100, and several int counters
        /// default to 0.
        /// </summary>
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                ([JobNum] [int] IDENTITY(1,1) NOT NULL,
	            [Status] [int] NULL DEFAULT 100,
	            [Action] [int] NULL DEFAULT 100,
	            [TimeStamp] [datetime] NULL,
	            [CreatedBy] [nvarchar](100) NULL,
	            [CreatorNum] [int] NULL,
	            [RunUser] [nvarchar](100) NULL,
	            [RunAsLocalSystem] [int] NULL DEFAULT 0,
	            [Started] [datetime] NULL,
	            [Ended] [datetime] NULL,
                [DspNum] [int] NULL,
                [SessionID] [nvarchar](40) NULL,
	            [Dependencies] [nvarchar](1000) NULL,
	            [DepWait] [int] NULL DEFAULT 0,
	            [Param] [nvarchar](4000) NULL,
	            [Result] [nvarchar](4000) NULL,
	            [LogCompression] [nvarchar](10) NULL,
	            [UserNotification] [int] NULL,
	            [DataSent] [int] NULL DEFAULT 0,
	            [DataReceived] [int] NULL DEFAULT 0,
	            [WorkItemID] [int] NULL,
                [BiDependencies] [int] NULL,
                [BatchNumber] [int] NULL,
                [RefreshQuery] [int] NULL,
                [BundleID] [int] NULL)");


        /// <summary>
        /// currentDbLevel decides which later columns go into the extra statement. At level 31 or
        /// above, TemplateProcess is included.
        /// </summary>
        protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
        {
            Result result = null;

            try
            {
                if (_setDefaultValuesSeparately)
                {
                    SetProgress(DbProgressSeverity.Info, String.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.UpdatingTableDefinition, TableName));
                    var columns = new List<string>();


                    // This matches the level 31 TemplateProcess revision, which carries the same
                    // NOT NULL DEFAULT 0.
                    if (currentDbLevel >= 31)
                    {
                        columns.Add("TemplateProcess [int] NOT NULL DEFAULT 0");
                    }

                    if (columns.Count > 0)
                    {
                        var builder = new StringBuilder();
                        // JobNum opens the list, so the statement has a column ahead of the
                        // collected ones and the opening parenthesis.
                        builder.AppendLine("([JobNum] [int] NOT NULL,");
                        for (int i = 0; i < columns.Count; i++)
                        {
                            // The last column closes the parenthesis instead of taking a comma.
                            // With the single TemplateProcess entry, i is 0 and Count - 1 is 0, so
                            // the line becomes "TemplateProcess [int] NOT NULL DEFAULT 0)".
                            builder.AppendLine(columns[i] + (i < columns.Count - 1 ? "," : ")"));
                        }
                        DbCreateTable dbCreateTable = new DbCreateTable(TableName, builder.ToString());
                        result = dbCreateTable.TryExecute(dbClient);
                        // A failed create is reported as an error progress message, and its
                        // failure is returned unchanged.
                        if (!result)
                        {
                            SetProgress(DbProgressSeverity.Error, result.Error);
                        }
                    }
                    else
                    {
                        // Below level 31 nothing is collected, so no statement is run and the
                        // result is success.
                        result = Result.OKResult;
                    }
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into a failed result carrying it, and is also passed to
                // the shared handler.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }


        /// <summary>
        /// These use the constructor without a level, so each index has level 0 and minimum level
        /// 0. Each is skipped when it already exists.
        /// </summary>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            { new DbCreateTableIndex(TableName, "Status_1", "Status") },
            { new DbCreateTableIndex(TableName, "ActionIndex", "Action") },
            { new DbCreateTableIndex(TableName, "DspIndex", "DspNum") }
        };

        /// <summary>
        /// Each entry carries the database level it belongs to. The level 39 change uses MySQL
        /// backtick syntax and is tagged DbType.MYSQL.
        /// </summary>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            { new DbAddTableColumn(31, TableName, "EventId", "int") },
            { new DbAddTableColumn(31, TableName, "EventDataId", "int") },
            { new DbAddTableColumn(31, TableName, "TemplateProcess", "int NOT NULL DEFAULT 0") },
            { new DbCreateTableIndex(32, TableName, "EventIndex", "EventId") },
            { new DbChangeTable(39, TableName, "MODIFY COLUMN `Param` nvarchar(8000), MODIFY COLUMN `Result` nvarchar(8000)", DbType.MYSQL) }, // workaround for MYSQL 65535 limit
            { new DbCreateTableIndex(32, TableName, "EventIndex", "EventId") }
        };
        /// <summary>
        /// This is a fixed name, not derived from TableName as in the stats history table.
        /// </summary>
        public string PrimaryKeyName => "cadms4_jobs_pk";
        public string PrimaryKeyColumns => "JobNum";
        // the agent job's columns as JobsDataAccess writes them
        public string HistoryColumns => "JobGUID, MasterJobGUID, AgentGUID, AgentName, IsObsolete, CSN, JSN, Tasks, StartDateTime, StopDateTime, Status, ActiveTaskGUID, CurrentActivity";
    }
}
