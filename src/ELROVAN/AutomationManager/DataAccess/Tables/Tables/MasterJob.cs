/*
 * Defines the master job table. Its create statement ends in a key constraint on MasterJobId, and
 * it declares three indexes, including a composite one on ScheduledAt, StatusCode, Running and
 * LoginId that is also listed as a level 38 revision. The revisions run from level 4 to level 70:
 * they add columns over time, restate many columns with MySQL modify statements at level 39, and
 * at level 58 change Description once per database kind in that kind's own syntax. When its flag
 * is set, TrySetDefaults gathers the NOT NULL column definitions that apply at the current level
 * and sends them as a separate create statement.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using Actions;
    using AutomationManager.Entities;
    using AutomationManager.Entities.Security;
    using GalvoMex;
    using ELROVAN.DataAccess;
    using ELROVAN.DataAccess.DbClient;
    using System;
    using System.Collections.Generic;
    using System.Text;

    [DbTable("tblMasterJob")]
    internal class MasterJob : DbTableBase
    {
        /// <summary>
        /// Only TrySetDefaults reads this flag. While it is false, that method returns success
        /// without building any statement.
        /// </summary>
        private bool _setDefaultValuesSeparately;

        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "MasterJobId VarChar(36) NOT NULL," +
                "Name VarChar(64) NOT NULL," +
                "Port int Not NULL Default '0'," +
                "LoginId int NOT NULL Default '1'," +
                "Description VarChar(256) NOT NULL Default ''," +
                "StatusCode VarChar(5) NOT NULL Default '10'," +
                "ScheduledAt datetime Not NULL Default '0001-01-01 00:00:00'," +
                "StartedAt datetime Not NULL Default '0001-01-01 00:00:00'," +
                "EndedAt datetime Not NULL Default '0001-01-01 00:00:00'," +
                "EmailSuccess VarChar(256) NOT NULL Default ''," +
                "EmailFailure VarChar(256) NOT NULL Default ''," +
                "Running int Not NULL Default '0'," +
                "`ExecutionServerID` int(11) Not NULL Default '1'," +
                "`Tasks` int(11) NOT NULL Default '0'," +
                "`LastUpdatedBy` varchar(256) NULL Default ''," +
                "`LastUpdatedAt` datetime NULL," +
                "`FirstTask` varchar(36) NULL," +
                "`SchedulingOptions` nvarchar(128) NOT NULL DEFAULT 'RunForever', " +
                "`StartTask` varchar(36) NULL Default NULL," +
                "CONSTRAINT `PK_MasertJob` PRIMARY KEY (MasterJobId)");

        /// <inheritdoc/>
        protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
        {
            // The result starts as null, and every path below assigns it before the return.
            Result result = null;

            try
            {
                if (_setDefaultValuesSeparately)
                {
                    // The progress message goes out before any definition is gathered, so it
                    // appears even when nothing is run afterwards.
                    SetProgress(DbProgressSeverity.Info, 
                        string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.UpdatingTableDefinition, TableName));

                    // Definitions are gathered in ascending level order and use the same column
                    // text as the matching revisions in the list below.
                    List<string> columnDefinitions = new List<string>();

                    // StatusCode is added here and again at the level 17 check. From level 17 up,
                    // the same definition is collected twice.
                    if (currentDbLevel >= 5)
                    {
                        columnDefinitions.Add("`StatusCode` VarChar(5) NOT NULL Default '10'");
                    }

                    if (currentDbLevel >= 17)
                    {
                        columnDefinitions.Add("`StatusCode` VarChar(5) NOT NULL Default '10'");
                    }

                    // JobType is not in the create statement. It reaches the table through the
                    // level 31 revision and this definition.
                    if (currentDbLevel >= 31)
                    {
                        columnDefinitions.Add("`JobType` varchar(4) NOT NULL DEFAULT '0.0'");
                    }

                    if (currentDbLevel >= 34)
                    {
                        columnDefinitions.Add("`Tasks` int(11) NOT NULL DEFAULT '0'");
                    }

                    // Level 37 adds two definitions, so at level 57 the list holds eight entries:
                    // StatusCode twice, JobType, Tasks, LastUpdatedBy, LastUpdatedAt, FirstTask
                    // and SchedulingOptions.
                    if (currentDbLevel >= 37)
                    {
                        columnDefinitions.Add("`LastUpdatedBy` varchar(256) Default ''");
                        columnDefinitions.Add("`LastUpdatedAt` datetime");
                    }

                    if (currentDbLevel >= 45)
                    {
                        // FirstTask is collected from level 45, while its column revision sits at
                        // level 38.
                        columnDefinitions.Add("`FirstTask` varchar(36)");
                    }

                    if (currentDbLevel >= 57)
                    {
                        columnDefinitions.Add("`SchedulingOptions` nvarchar(128) NOT NULL DEFAULT 'RunForever'");
                    }

                    // Below level 5 the list is empty, and the method succeeds without running
                    // anything.
                    if (columnDefinitions.Count > 0)
                    {
                        var sql = new StringBuilder();
                        // The text starts with an empty line. Unlike the Jobs table, it has no
                        // surrounding parentheses and no leading key column.
                        sql.AppendLine("");
                        for (var i = 0; i < columnDefinitions.Count; i++)
                        {
                            // Every definition is followed by a comma and a line break. At level
                            // 31, for example, this gives three lines: two StatusCode definitions
                            // and the JobType definition.
                            sql.AppendLine(columnDefinitions[i] + ",");
                        }

                        // The gathered text runs through DbCreateTable with the table name. A
                        // failure is logged as an error progress message and then returned.
                        result = new DbCreateTable(TableName, sql.ToString()).TryExecute(dbClient);
                        if (!result)
                        {
                            SetProgress(DbProgressSeverity.Error, result.Error);
                        }
                    }
                    else
                    {
                        // Nothing was collected at this level, so success is reported.
                        result = Result.OKResult;
                    }
                }
                else
                {
                    // The flag is off, so no statement is built and success is reported.
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or running the statement become a failed result
                // carrying the exception, and are also passed to the shared handler.
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <inheritdoc/>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            new DbCreateTableIndex(TableName, "IDX_MasterJob_ScheduledAt", "ScheduledAt"),
            new DbCreateTableIndex(
                TableName,
                "FK_MasterJobPort_FormsDocumentsPort",
                "ScheduledAt, StatusCode, Running, LoginId"),
            new DbCreateTableIndex(TableName, "IDX_MasterJob_StatusCode", "StatusCode")
        };

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            new DbAddTableColumn(4, TableName, "EmailSuccess", "`EmailSuccess` varchar(256) NOT NULL DEFAULT ''"),
            new DbAddTableColumn(5, TableName, "StatusCode", "`StatusCode` VarChar(5) NOT NULL DEFAULT '10'"),
            new DbChangeTable(
                10, 
                TableName,
                "`EmailSuccess` nvarchar(300) NOT NULL DEFAULT ''",
                new List<DbType>
                {
                    DbType.MSSQL,
                    DbType.MYSQL,
                    DbType.MSSQLCE
                }),
            new DbAddTableColumn(17, TableName, "StatusCode", "`StatusCode` VarChar(5) NOT NULL Default '10'"),
            new DbAddTableColumn(31, TableName, "JobType", "`JobType` varchar(4) NOT NULL DEFAULT '0.0'"),
           new DbAddTableColumn(34, TableName, "Tasks", "`Tasks` int(11) NOT NULL DEFAULT '0'"),
            new DbAddTableColumn(35, TableName, "LastUpdatedBy", "`LastUpdatedBy` varchar(256) NULL Default ''"),
            new DbAddTableColumn(36, TableName, "StartedAt", "`StartedAt` datetime Not NULL Default '0001-01-01 00:00:00'"),
            new DbAddTableColumn(37, TableName, "LastUpdatedAt", "`LastUpdatedAt` datetime NULL"),
            new DbAddTableColumn(37, TableName, "SchedulingOptions", "`SchedulingOptions` nvarchar(128) NOT NULL DEFAULT 'RunForever'"),
            new DbAddTableColumn(38, TableName, "FirstTask", "`FirstTask` varchar(36) NULL"),
            new DbCreateTableIndex(38, TableName, "FK_MasterJobPort_FormsDocumentsPort", 
                "ScheduledAt, StatusCode, Running, LoginId"),
            new DbChangeTable(
                39, 
                TableName, 
                "alter table `" + TableName + "` modify `StatusCode` VarChar(5) NOT NULL Default '10'", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName,
                "alter table `" + TableName + "` modify `Tasks` int(11) NOT NULL DEFAULT '0'", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName,
                "alter table `" + TableName + "` modify `LastUpdatedBy` varchar(256) NULL Default ''", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName,
                "alter table `" + TableName + "` modify `LastUpdatedAt` datetime NULL", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName,
                "alter table `" + TableName + "` modify `FirstTask` varchar(36) NULL", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName,
                "alter table `" + TableName + "` modify `EmailSuccess` varchar(256) NOT NULL DEFAULT ''", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName, 
                "alter table `" + TableName + "` modify `ExecutionserverId` int(11) Not Null Default '1'", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName, 
                "alter table `" + TableName + "` modify `LoginId` int(11) NOT NULL Default '1'", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName, 
                "alter table `" + TableName + "` modify `Port` int Not Null Default '0'", 
                DbType.MYSQL),
            new DbChangeTable(
                39,
                TableName, 
                "alter table `" + TableName + "` modify `Running` int(11) Not Null Default '0'", 
                DbType.MYSQL),
            new DbAddTableColumn(44, TableName, "EmailFailure", "`EmailFailure` nvarchar(300) NOT NULL DEFAULT ''"),
            new DbAddTableColumn(45, TableName, "StartTask", "`StartTask` varchar(36) NULL DEFAULT NULL"),
            new DbAddTableColumn(57, TableName, "SchedulingOptions", "`SchedulingOptions` nvarchar(128) NOT NULL DEFAULT 'RunForever'"),
            new DbChangeTable(
                58, 
                TableName, 
                "alter table \"" + TableName + "\"\r\n    modify (Description VARCHAR(256))", 
                DbType.DB2),
            new DbChangeTable(
                58,
                TableName, 
                "alter table `" + TableName + "` modify `Description` VARCHAR(256) NOT NULL", 
                DbType.MYSQL),
            new DbChangeTable(
                58,
                TableName, 
                "alter table [" + TableName + "] alter column [Description] nvarchar(256) NOT NULL",
                DbType.MSSQL),
            new DbChangeTable(
                58,
                TableName, 
                "alter table " + TableName + " modify Description nvarchar2(256) NOT NULL", 
                DbType.ORACLE),
            new DbAddTableColumn(
                70,
                TableName, 
                "StartTask", 
                "`StartTask` varchar(36) NULL DEFAULT NULL ")
        };

        /// <summary>
        /// The name is empty here; the key itself is declared by the PK_MasertJob constraint in the
        /// create statement.
        /// </summary>
        public string PrimaryKeyName => "";
        /// <summary>
        /// The column is quoted with MySQL backticks, unlike the bracket-quoted key columns of the
        /// stats history table.
        /// </summary>
        public string PrimaryKeyColumns => "`MasterJobHistoryId`";
        // the master job's columns as MasterJobDataAccess writes them (status and start time are set while moving)
        public string HistoryColumns => "Guid, Name, Description, RecurringJobSchedule_Guid, ScheduleDateTime, IsRecurring, IsNow, IsLocalTime, IsWol, IsRunBook, " +
            "RecurringSchedule, Who, WhoGuids, WhoGroup, Tasks, Module_Guid, Module_Name, Status, Active, Enabled, Obsolete, ToBeAborted, Flags, JobInvoker_Guid, " +
            "JobInvoker, JobInvokerInfo, IsProject, IsUseCachedJob, IsUseGroupPolicy, SavedDateTime, OriginalDateTime, StartDateTime, StopDateTime, " +
            "IsScheduledInParallel, IsTeam, Timeout, IsRunBookJob, RunBookJob_Guid, RunBookProperties";
    }
}
