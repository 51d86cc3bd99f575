/*
 * Describes the files table, whose create statement makes FileNum an identity column with a
 * clustered primary key and holds file bytes in a varbinary(max) column. The ProductFile index on
 * FileLink is listed both for creation and as a level-24 revision. New tables get it from the
 * create path, and tables below level 24 get it on update.
 */
using System.Collections.Generic;

using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient.SqlServer;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblFiles")]
    class Files : DbTableBase
    {
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                        ([FileNum] [int] IDENTITY(1,1) NOT NULL,
	                    [FileType] [int] NULL,
	                    [FileLink] [int] NULL,
	                    [File] [varbinary](max) NULL,
	                    [Companies] [nvarchar](500) NULL,
	                    [Departments] [nvarchar](500) NULL,
	                    [Locations] [nvarchar](500) NULL,
	                    CONSTRAINT [PK_tblFiles] PRIMARY KEY CLUSTERED
	                    (
		                    [FileNum] ASC
	                    )
	                    WITH (PAD_INDEX  = OFF,
	                    STATISTICS_NORECOMPUTE  = OFF,
	                    IGNORE_DUP_KEY = OFF,
	                    ALLOW_ROW_LOCKS  = ON,
	                    ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY])");

        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            { new DbCreateTableIndex(TableName, "ProductFile", "FileLink") }
        };

        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            { new DbCreateTableIndex(24, TableName, "ProductFile", "FileLink") },
            { new DbChangeTable(39, TableName, "MODIFY [File] LONGBLOB", DbType.MYSQL) }
        };


    }
}
