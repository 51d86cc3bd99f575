/*
 * Declares tblTrusts with only a create statement: a named trust with source and key text, an
 * integer delay, an integer heartbeat interval, and nullable audit columns.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblTrusts")]
	internal class Trusts : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				// nDelay and nHearbeatInterval are NOT NULL INT columns with no default, so every
				// insert must supply both values.
				return new DbCreateTable(TableName, "CREATE TABLE [tblTrusts] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sName] NVARCHAR(256) NOT NULL\r\n                                        ,   [sSource] NVARCHAR(256) NULL\r\n                                        ,   [sKey] NVARCHAR(256) NULL\r\n                                        ,   [nDelay] INT NOT NULL \r\n                                        ,   [nHearbeatInterval] INT NOT NULL\r\n                \t                    ,   [uPerformedBy] UNIQUEIDENTIFIER NULL\r\n                \t                    ,   [dtPerformed] DATETIME NULL\r\n                                        )");
			}
		}
	}
}
