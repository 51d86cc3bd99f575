/*
 * Describes the tblMasterJobHistory table for the DbTableBase machinery. Each row is keyed by
 * MasterJobHistoryId and carries a MasterJobId, naming, port, login, status and timing columns,
 * along with e-mail targets, task counts, update details and scheduling options. StatusCode is
 * stored as text here, defaulting to '10'. Except for LastUpdatedAt, which has no default, the
 * datetime columns default to 0001-01-01 00:00:00 rather than NULL. Revision 70 adds StartTask
 * with the same nullable definition the create statement uses.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblMasterJobHistory")]
    internal class MasterJobHistory : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "MasterJobHistoryId varchar(36) NOT NULL," +
                "MasterJobId varchar(36) NOT NULL," +
                "`Name` varchar(64) NOT NULL," +
                "`Port` int(11) NOT NULL DEFAULT '0'," +
                "`LoginId` int(11) NOT NULL DEFAULT '1'," +
                "`Description` varchar(256) NOT NULL DEFAULT ''," +
                "`StatusCode` varchar(5) NOT NULL DEFAULT '10'," +
                "`ScheduledAt` datetime NOT NULL DEFAULT '0001-01-01 00:00:00'," +
                "`StartedAt` datetime NOT NULL DEFAULT '0001-01-01 00:00:00'," +
                "`EndedAt` datetime NOT NULL DEFAULT '0001-01-01 00:00:00'," +
                "`EmailSuccess` varchar(256) NOT NULL DEFAULT ''," +
                "`EmailFailure` varchar(256) NOT NULL DEFAULT ''," +
                "`Running` int(11) NOT NULL DEFAULT '0'," +
                "`ExecutionServerID` int(11) NOT NULL DEFAULT '1'," +
                "`Tasks` int(11) NOT NULL DEFAULT '0'," +
                "`LastUpdatedBy` varchar(256) DEFAULT ''," +
                "`LastUpdatedAt` datetime," +
                "`FirstTask` varchar(36) NULL," +
                "`SchedulingOptions` nvarchar(128) NOT NULL DEFAULT 'RunForever'," +
                "`StartTask` VARCHAR(36) NULL DEFAULT NULL," +
                "CONSTRAINT `PK_MasterJobHistory` PRIMARY KEY (`MasterJobHistoryId`)");

        /// <inheritdoc/>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
        {
            // Builds a new list on each read, so callers never share one instance.
            get
            {
                // All three indexes receive this value as their last argument, unlike other
                // tables, whose index revisions pass the number first in the revision list.
                var defaultCreateIndexRevision = 61;
                // The first index name is used as it stands; it covers ScheduledAt, StatusCode,
                // Running and LoginId.
                return new List<DbCreateTableIndex>
                {
                    new DbCreateTableIndex(
                        TableName,
                        "FK_MasterJobHistoryPort_FormsDocumentsPort",
                        "`ScheduledAt`, `StatusCode`, `Running`, `LoginId`", defaultCreateIndexRevision),
                    new DbCreateTableIndex(
                        TableName,
                        "IDX_MasterJobHistory_MasterJobId",
                        "`MasterJobId`",
                        defaultCreateIndexRevision),
                    new DbCreateTableIndex(
                        TableName,
                        "IDX_MasterJobHistory_StatusCode",
                        "`StatusCode`",
                        defaultCreateIndexRevision)
                };
            }
        }

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions =>
            new List<DbTableRevision>
            {
                new DbAddTableColumn(
                    70,
                    TableName, 
                    "StartTask", 
                    "`StartTask` varchar(36) NULL DEFAULT NULL ")
            };

        /// <summary>
        /// Matches the constraint name in the create definition, so the two must change together.
        /// </summary>
        public string PrimaryKeyName => "PK_MasterJobHistory";
        /// <summary>
        /// Names the same single key column as the CONSTRAINT clause.
        /// </summary>
        public string PrimaryKeyColumns => "`MasterJobHistoryId`";
    }
}
