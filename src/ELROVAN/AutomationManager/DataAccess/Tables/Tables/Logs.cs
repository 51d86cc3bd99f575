/*
 * Describes the tblLogs table for the DbTableBase machinery. Each row is an auto-numbered entry
 * tied to a MasterJobID, with an optional LoginId, a time, a type and up to 1000 characters of
 * text. Entries are indexed by MasterJobID and by LogType. Revision 3 adds LoginId with the same
 * nullable, NULL-default definition used at creation.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using AutomationManager.DataAccess.Tables.Tables.Actions;
    using System.Collections.Generic;

    /// <summary>
    /// LogID is AUTO_INCREMENT, so the database numbers new rows and inserts need not supply it.
    /// </summary>
    [DbTable("tblLogs")]
    internal class Logs : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "`LogID` int(11) NOT NULL AUTO_INCREMENT," +
                "`MasterJobID` varchar(36) NOT NULL," +
                "`LoginId` int(11) NULL  default NULL," +
                "`LogTime` datetime NOT NULL," +
                "`LogType` int(11) NOT NULL," +
                "`LogText` nvarchar(1000) NOT NULL," +
                "CONSTRAINT `PK_Logs` PRIMARY KEY (`LogID`)");

        /// <inheritdoc/>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            new DbCreateTableIndex(TableName, "IDX_Logs_MasterJobId", "`MasterJobID`"),
            new DbCreateTableIndex(TableName, "IDX_Logs_LogType", "`LogType`")
        };

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            new DbAddTableColumn(
                3,
                TableName,
                "LoginId",
                "`LoginId` int(11) NULL  default NULL")
        };
    }
}
