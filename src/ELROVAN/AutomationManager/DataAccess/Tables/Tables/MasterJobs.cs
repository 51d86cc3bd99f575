/*
 * Defines the tblMasterJobs table with one column, a 36-character MasterJobId that is also its
 * primary key; it declares no indexes or revisions.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using AutomationManager.DataAccess.Tables.Tables.Actions;

    [DbTable("tblMasterJobs")]
    internal class MasterJobs : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "`MasterJobId` varchar(36) NOT NULL," +
                "CONSTRAINT `PK_MasterJobs` PRIMARY KEY (`MasterJobId`)");
    }

}
