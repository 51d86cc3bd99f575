/*
 * Describes the tblJobStats table for the DbTableBase machinery: one row per MasterJobId, holding
 * a status code, a port and a job count. It also supplies three indexes and two numbered
 * revisions. The create definition already holds the NrJobs column and the MasterJobId/StatusCode
 * index that revisions 16 and 24 add, so a new table is built with both at once.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
    using System.Collections.Generic;

    [DbTable("tblJobStats")]
    internal class JobStats : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "`MasterJobId` varchar(36) NOT NULL," +
                "`StatusCode` int(11) NOT NULL DEFAULT '1'," +
                "`Port` int(11) NOT NULL DEFAULT '0'," +
                "`NrJobs` int(11) NOT NULL DEFAULT '0'," +
                "CONSTRAINT `PK_JobStats` PRIMARY KEY (`MasterJobId`)");

        /// <inheritdoc/>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            new DbCreateTableIndex(TableName, "IDX_JobStats_MasterJobId_StatusCode", $"`MasterJobId`, `StatusCode`"),
            new DbCreateTableIndex(TableName, "IDX_JobStats_Port_StatusCode", $"`Port`, `StatusCode`"),
            new DbCreateTableIndex(TableName, "FK_JobStatsMasterJobId_JobTxTemplateId", $"`MasterJobId`")
        };

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            new DbAddTableColumn(16, TableName, "NrJobs", "`NrJobs` int(11) NOT NULL DEFAULT '0'"),
            new DbCreateTableIndex(24, TableName, "IDX_JobStats_MasterJobId_StatusCode", $"`MasterJobId`, `StatusCode`")
        };

        /// <summary>
        /// Matches the constraint name given in the create definition, so the two must be renamed
        /// together.
        /// </summary>
        public string PrimaryKeyName => "PK_JobStats";
        /// <summary>
        /// Backtick-quoted like the column names in the create definition.
        /// </summary>
        public string PrimaryKeyColumns => "`MasterJobId`";
        /// <summary>
        /// Lists all four columns in the order the create definition declares them.
        /// </summary>
        public string HistoryColumns => "`MasterJobId`, `StatusCode`, `Port`, `NrJobs`";
        public JobStats()
        {
        }

    }

}
