/*
 * Defines the tblConsoles table, keyed by a RegistryType string. Its revisions add a time-to-live
 * column at 22 and a machine-name column at 30, then apply a MySQL-only datetime2 change at 39.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblConsoles")]
    class Consoles : DbTableBase
    {
        protected override DbCreateTable CreateTableSql
        {
            get { return new DbCreateTable(TableName, "RegistryType nvarchar(255) primary key"); }
        }

        protected override IEnumerable<DbTableRevision> GetTableRevisions
        {
            get
            {
                // Each DbAddTableColumn entry carries two definitions of one column; the
                // RegistryMachineName pair differs only in stating NULL explicitly.
                return new List<DbTableRevision>()
                {
                    new DbAddTableColumn(22, TableName, "RegistryTimeToLiveMinutes int not null default 0", "RegistryTimeToLiveMinutes int NOT NULL DEFAULT 0"),
                    new DbAddTableColumn(30, TableName, "RegistryMachineName nvarchar(255)", "RegistryMachineName nvarchar(255) NULL"),
                    new DbChangeTable(39, TableName, "datetime2", ELROVAN.DataAccess.DbType.MYSQL),
                };
            }
        }
    }
}
