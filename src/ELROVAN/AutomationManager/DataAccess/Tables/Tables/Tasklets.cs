/*
 * Declares tblTasklets, the table of named tasklets with category, container, version, source text
 * and original/revision bookkeeping. It also adds a defaults step that seeds a change-trigger
 * setting. Creation, revisions and defaults all go through the DbTableBase overrides. The defaults
 * step hands off to Settings, so the trigger setting lives in tblSettings under TASKLETCHANGEDGUID
 * with target Guid.Empty.
 */
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblTasklets")]
	internal class Tasklets : DbTableBase
	{
		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblTasklets] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sName] NVARCHAR(256) NOT NULL\r\n                \t                    ,   [sDescription] NVARCHAR(MAX) NULL\r\n                                        ,   [bIsPublic] BIT NOT NULL\r\n                                        ,   [uCategory] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [uContainer] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [bIsDeleted] BIT NOT NULL\r\n                                        ,   [uVersion] UNIQUEIDENTIFIER NOT NULL\r\n           \r\n                                        ,   [sSource] NVARCHAR(MAX) NULL\r\n                                        ,   [uType] NVARCHAR(256) NULL\r\n                                        ,   [uSyntax] NVARCHAR(256) NULL\r\n                                        ,   [bIsBuiltIn] BIT NOT NULL\r\n                                        ,   [sExtensionVersion] NVARCHAR(256) NULL\r\n\r\n                                        ,   [uOriginal] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [nRevision] INT NOT NULL\r\n                                     \r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [dtPerformed] DATETIME NOT NULL\r\n                                        )");
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				// All three columns arrive at tag 62 as nullable NVARCHAR(max), so existing rows
				// need no values for sDefinition, sBinaryData or sExtendedData.
				return new List<DbTableRevision>(3)
				{
					new DbAddTableColumn(62, TableName, "sDefinition", "NVARCHAR(max) NULL"),
					new DbAddTableColumn(62, TableName, "sBinaryData", "NVARCHAR(max) NULL"),
					new DbAddTableColumn(62, TableName, "sExtendedData", "NVARCHAR(max) NULL")
				};
			}
		}

		/// <summary>
		/// Once the TASKLETCHANGEDGUID setting is found, repeat calls return early from the helper,
		/// so no second trigger row is written.
		/// </summary>
		protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
		{
			return Settings.TryCreateTriggerIfNotExists(dbClient, SettingType.TASKLETCHANGEDGUID);
		}
	}
}
