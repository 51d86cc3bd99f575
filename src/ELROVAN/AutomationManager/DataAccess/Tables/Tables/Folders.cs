/*
 * Describes the folders table: an identity FolderNum, a required FolderName and a nullable
 * LinkedTo, which is indexed as FolderLink when the table is created.
 */
using System.Collections.Generic;

using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient.SqlServer;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblFolders")]
    class Folders : DbTableBase
    {
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                ([FolderNum] [int] IDENTITY(1,1) NOT NULL,
	            [FolderName] [nvarchar](200) NOT NULL,
	            [LinkedTo] [int] NULL)");
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            { new DbCreateTableIndex(TableName, "FolderLink", "LinkedTo") }
        };

        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            { new DbAddTableColumn(53, TableName, "ColorCoding", "int NULL") }
        };

    }
}
