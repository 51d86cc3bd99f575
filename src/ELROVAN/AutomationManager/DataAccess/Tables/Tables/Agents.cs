/*
 * Defines the tblAgents table, keyed by a GuidAgent string, along with the ordered list of
 * revisions that later add scheduling, queueing, filtering, progress and status columns or alter
 * column types on MySQL.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblAgents")]
    class Agents : DbTableBase
    {
        protected override DbCreateTable CreateTableSql
        {
            get { return new DbCreateTable(TableName, "GuidAgent nvarchar(40) primary key"); }
        }

        /// <summary>
        /// Revision numbers need not be unique per table: 31 adds two columns, and 39 holds two
        /// DbChangeTable entries, both for MySQL only, one given datetime2 and one given the
        /// pattern nvarchar((.*)).
        /// </summary>
        protected override IEnumerable<DbTableRevision> GetTableRevisions
        {
            get
            {
                // Each DbAddTableColumn entry gives two definitions of the same column. Several
                // differ only in type, such as int versus bit for Scheduled or datetime2 versus
                // datetime NULL for SchedulerWatcherTimeStarted, or in nullability. Entries such
                // as VersionType and StatusSummary repeat an identical definition. The list is
                // kept in ascending revision order, from 18 to 69.
                return new List<DbTableRevision>()
                {
                    new DbAddTableColumn(18, TableName, "Scheduled int NOT NULL DEFAULT 0", "Scheduled bit NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(20, TableName, "SchedulerWatcherTimeStarted datetime2", "SchedulerWatcherTimeStarted datetime NULL"),
                    new DbAddTableColumn(23, TableName, "SchedulerMachineName nvarchar(255)", "SchedulerMachineName nvarchar(255) NULL"),
                    new DbAddTableColumn(29, TableName, "VersionType int NOT NULL DEFAULT 0", "VersionType int NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(31, TableName, "CheckCompleteness int NOT NULL DEFAULT 0", "CheckCompleteness bit NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(31, TableName, "StatusSummary int NOT NULL DEFAULT 0", "StatusSummary int NOT NULL DEFAULT 0"),
                    new DbChangeTable(39, TableName, "datetime2", ELROVAN.DataAccess.DbType.MYSQL),
                    new DbChangeTable(39, TableName, "nvarchar((.*))", ELROVAN.DataAccess.DbType.MYSQL),
                    new DbAddTableColumn(41, TableName, "IsQueued int not null default 0", "IsQueued bit not null default 0"),
                    new DbAddTableColumn(54, TableName, "FilterApplications int not null default 0", "FilterApplications bit not null default 0"),
                    new DbAddTableColumn(65, TableName, "InstallationProgress int not null default 0", "InstallationProgress int NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(68, TableName, "MinimumStatusUpdateinterval int not null default 0", "MinimumStatusUpdateinterval int NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(69, TableName, "SchedulerNextWatcher int not null default 0", "SchedulerNextWatcher int NULL DEFAULT 0")
                };
            }
        }
    }
}
