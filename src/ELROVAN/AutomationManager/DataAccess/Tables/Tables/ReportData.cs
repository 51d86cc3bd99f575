/*
 * Declares tblReportData with only a create statement. Each row holds one stored report dataset:
 * its creation time, a report key, the user GUID and XML data. uReport is an NVARCHAR(256) column,
 * not a UNIQUEIDENTIFIER.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblReportData")]
	internal class ReportData : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblReportData] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [dCreated] DATETIME NOT NULL\r\n                                        \r\n                                        ,   [uReport] NVARCHAR(256) NOT NULL\r\n                                        ,   [uUser] UNIQUEIDENTIFIER NOT NULL\r\n                                        \r\n                                        ,   [sData] XML NULL      \r\n                                        )");
			}
		}
	}
}
