/*
 * Declares tblUpdates, which records when updates were checked (dChecked) along with optional XML
 * data, and lists two revision entries for older tables.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblUpdates")]
	internal class Updates : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblUpdates] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL \r\n                                        ,   [dChecked] DATETIME NOT NULL\r\n                                        \r\n                                        ,   [sData] XML NULL \r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				List<DbTableRevision> revisions = new List<DbTableRevision>(2);
				revisions.Add(new DbChangeTable(8, TableName, ""));
				// This entry carries DbType.MYSQL and adds the primary key on uObjectUID. With no
				// GetTableIndexesSql override, this revision is where the key is declared.
				revisions.Add(new DbChangeTable(39, TableName, "ALTER TABLE [tblUpdates] ADD PRIMARY KEY ([uObjectUID])", DbType.MYSQL));
				return revisions;
			}
		}
	}
}
