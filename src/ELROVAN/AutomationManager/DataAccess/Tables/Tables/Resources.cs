/*
 * Declares tblResources: named resources whose type and container are both stored as NVARCHAR(256)
 * text, plus audit columns. A revision list extends older tables with source text, a repository
 * GUID, a primary key and component data.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblResources")]
	internal class Resources : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblResources] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sResource] NVARCHAR(256) NOT NULL         \r\n                                        ,   [uType] NVARCHAR(256) NOT NULL\r\n                                        ,   [uContainer] NVARCHAR(256) NOT NULL   \r\n                                        \r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NULL\r\n                                        ,   [dtPerformed] DATETIME NULL          \r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// Entries are listed by ascending tag, from 6 to 59. The entry tagged 39 carries
				// DbType.MYSQL and adds the primary key on uObjectUID as raw SQL. uRepository,
				// added at 13, is a nullable GUID column.
				return new List<DbTableRevision>(7)
				{
					new DbAddTableColumn(6, TableName, "sSource", "NVARCHAR(max) NULL"),
					new DbAddTableColumn(12, TableName, "uPerformedBy", "UNIQUEIDENTIFIER NULL"),
					new DbAddTableColumn(13, TableName, "sSource", "NVARCHAR(max) NULL"),
					new DbAddTableColumn(13, TableName, "uRepository", "UNIQUEIDENTIFIER NULL"),
					new DbChangeTable(39, TableName, "ALTER TABLE [tblResources] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL),
					new DbAddTableColumn(59, TableName, "", ""),
					new DbAddTableColumn(59, TableName, "uComponent", "")
				};
			}
		}
	}
}
