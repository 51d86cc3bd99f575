/*
 * Describes the dispatchers table: a create statement with an identity DspNum column plus text,
 * date and integer columns, and revisions that add or change columns for databases below levels 14
 * through 69. New tables come from the create statement alone; existing tables get the missing
 * changes through the base update loop.
 */
using System;
using System.Collections.Generic;

using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblDispatchers")]
    class Dispatchers : DbTableBase
    {
        /// <summary>
        /// The column list uses SQL Server bracket syntax, and protStatus already defaults to 0
        /// here, matching the level-39 change.
        /// </summary>
        protected override DbCreateTable CreateTableSql => new DbCreateTable(TableName, @"
                ([DspNum] [int] IDENTITY(1,1) NOT NULL,
	            [SessionID] [varchar](100) NULL,
                [HostName] [varchar](100) NULL,
	            [LastCommunicted] [datetime] NULL,
	            [Customer] [varchar](100) NULL,
	            [Department] [varchar](100) NULL,
	            [Location] [varchar](100) NULL,
	            [Max_Sessions] [int] NULL,
	            [IP_Address] [nvarchar](100) NULL,
                [protStatus] [int] NULL DEFAULT 0,
	            [elrovanProfiles] [nvarchar](50) NULL,
	            [MaxActiveSessions] [int] NULL,
	            [SyncWithElrovanDispatchers] [int] NULL,
	            [StartedFromProvider] [int] NULL,
	            [Version] [varchar](20) NULL,
	            [BuildNum] [int] NULL,
	            [WemPlatformVersion] [nvarchar](20) NULL,
	            [DomainName] [nvarchar](50) NULL,
	            [FormerName] [nvarchar](100) NULL)
            ");

        /// <summary>
        /// Entries run in list order and only above the current level; e.g. at level 22 the seven
        /// entries from level 23 onward run.
        /// </summary>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            {new DbAddTableColumn(14, TableName, "syncid", "VARCHAR(200)") },
            {new DbAddTableColumn(19, TableName, "deployingcapabilities", "BOOL DEFAULT NULL") },
            {new DbAddTableColumn(22, TableName, "NewBuildNum", "INT DEFAULT NULL") },
            {new DbAddTableColumn(23, TableName, "syncstatus", "BOOL DEFAULT NULL") },
            {new DbAddTableColumn(30, TableName, "IP_Address_List", "nvarchar(500)") },
            {new DbChangeTable(39, TableName, "CHANGE protStatus protStatus INT DEFAULT 0", DbType.MYSQL) }, // avoid issue on MarkUsers (if not admin, only 0 is allowed)
            {new DbChangeTable(39, TableName, "MODIFY COLUMN syncstatus INT DEFAULT NULL", DbType.MYSQL) }, // Mysql only (Type Boolean is not accepted : false in sql must be \'0\', not empty ' ')
            {new DbAddTableColumn(46, TableName, "isconsole", "INT DEFAULT 0") },
            {new DbAddTableColumn(65, TableName, "InstallDateTime", "datetime") },
            {new DbAddTableColumn(69, TableName, "LastStartDate", "datetime") }
        };
    }
}
