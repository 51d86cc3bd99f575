/*
 * Declares tblRunBooks, whose rows place a tasklet (uTasklet) in a book (uBook) at position
 * nSequenceNumber, with an optional uParent GUID.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblRunBooks")]
	internal class RunBooks : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblRunBooks] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uParent] UNIQUEIDENTIFIER NULL\r\n                                        ,   [nSequenceNumber] INT NOT NULL\r\n                                        \r\n                                        ,   [uBook] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uTasklet] UNIQUEIDENTIFIER NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// The entry tagged 39 carries DbType.MYSQL and adds the primary key on uObjectUID.
				// Both columns added at 59 are nullable GUIDs, so existing rows hold NULL for them
				// after the change.
				return new List<DbTableRevision>(3)
				{
					new DbChangeTable(39, TableName, "ALTER TABLE [tblRunBooks] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL),
					new DbAddTableColumn(59, TableName, "uWorkflow", "UNIQUEIDENTIFIER NULL"),
					new DbAddTableColumn(59, TableName, "uComponent", "UNIQUEIDENTIFIER NULL")
				};
			}
		}
	}
}
