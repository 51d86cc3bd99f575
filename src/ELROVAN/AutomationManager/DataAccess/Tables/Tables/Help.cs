/*
 * Describes the help table with five text and number columns and no indexes or revisions, so an
 * update only runs the base defaults and reports zero scripts.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblHelp")]
    class Help : DbTableBase
    {
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                   ([ProjectName] [nvarchar](80) NOT NULL,
	               [CategoryName] [nvarchar](80) NOT NULL,
	               [TopicName] [nvarchar](80) NOT NULL,
	               [HelpText] [ntext] NULL,
	               [HelpType] [smallint] NULL)");
    }
}
