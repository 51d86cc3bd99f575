/*
 * Declares tblTeams, which holds a team's name, description and audit columns. Its revision list
 * adds audit columns, a MySQL primary key, an icon and an encryption-key reference to older
 * tables.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblTeams")]
	internal class Teams : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblTeams] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sName] NVARCHAR(256) NOT NULL\r\n                                        ,   [sDescription] NVARCHAR(256) NULL\r\n                \t                    ,   [uPerformedBy] UNIQUEIDENTIFIER NOT NULL\r\n                \t                    ,   [dtPerformed] DATETIME NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// Every column added here is nullable, so it can be added to a table that already
				// has rows. sIcon uses the image type, and uEncryptionKey holds a GUID rather than
				// key bytes.
				return new List<DbTableRevision>(5)
				{
					new DbAddTableColumn(28, TableName, "uPerformedBy", "UNIQUEIDENTIFIER NULL"),
					new DbChangeTable(39, TableName, "ALTER TABLE [tblTeams] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL),
					new DbAddTableColumn(42, TableName, "sIcon", "image NULL"),
					new DbAddTableColumn(43, TableName, "uEncryptionKey", "UNIQUEIDENTIFIER NULL"),
					new DbAddTableColumn(53, TableName, "dtPerformed", "DATETIME NULL")
				};
			}
		}
	}
}
