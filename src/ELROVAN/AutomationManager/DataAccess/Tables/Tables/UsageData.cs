/*
 * Declares tblUsageData with only a create statement. Each row ties a process, a recipient and a
 * performer GUID to the time dtPerformed, and every column is NOT NULL.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblUsageData")]
	internal class UsageData : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblUsageData] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uProcess] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uRecipient] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uPerformer] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [dtPerformed] DATETIME NOT NULL\r\n                                        )");
			}
		}
	}
}
