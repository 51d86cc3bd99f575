/*
 * Describes the tblAddOns table: its creation statement has a single required AddOnClassName
 * column, and its revision list adds product version and product name columns to an existing
 * table.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblAddOns")]
    class AddOns : DbTableBase
    {
        protected override DbCreateTable CreateTableSql
        {
            get { return new DbCreateTable(TableName, "AddOnClassName nvarchar(255) NOT NULL"); }
        }

        protected override IEnumerable<DbTableRevision> GetTableRevisions
        {
            get
            {
                // Revisions 63 and 64 each add a NOT NULL column with an empty-string default, so
                // rows that already exist get a value when the column is added.
                return new List<DbTableRevision>()
                {
                    new DbAddTableColumn(63, TableName, "AddOnProductVersion", "nvarchar(80) NOT NULL DEFAULT ''"),
                    new DbAddTableColumn(64, TableName, "AddOnProductName", "nvarchar(255) NOT NULL DEFAULT ''")
                };
            }
        }
    }
}
