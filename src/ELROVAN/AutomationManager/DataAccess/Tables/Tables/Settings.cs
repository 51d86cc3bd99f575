/*
 * Defines tblSettings, a store whose rows are addressed by a setting type (sType) and a target
 * GUID, and supplies static helpers that seed such rows. TrySetDefaults makes sure the
 * global-properties trigger setting exists, and Tasklets calls the same trigger helper for its own
 * setting type. Both helpers follow one pattern: read the row for the type with target Guid.Empty,
 * stop if the read failed or found something, and otherwise write the setting.
 */
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
	[DbTable("tblSettings")]
	internal class Settings : DbTableBase
	{
		// lower case names of the job tables (compared with tableName.ToLower())
		internal const string JOB = "tbljobs";
		internal const string JOBSTATS = "tbljobstats";
		internal const string MASTERJOB = "tblmasterjob";
		internal const string JOBSHISTORY = "tbljobshistory";
		internal const string JOBSTATSHISTORY = "tbljobstatshistory";
		internal const string MASTERJOBHISTORY = "tblmasterjobhistory";

		protected override DbCreateTable CreateTableSql
		{
			get
			{
				return new DbCreateTable(TableName, "CREATE TABLE [tblSettings] \r\n                                        (\r\n                                            [uObjectUID] UNIQUEIDENTIFIER NOT NULL       \r\n                                        ,   [sType] NVARCHAR(256) NOT NULL\r\n                                        ,   [uTarget] UNIQUEIDENTIFIER NOT NULL\r\n                                        ,   [sValue] NVARCHAR(MAX) NULL\r\n                                        ,   [sData1] NVARCHAR(MAX) NULL\r\n                                        ,   [sData2] NVARCHAR(MAX) NULL\r\n                                        ,   [dBinaryData] VARBINARY(MAX) NULL    \r\n                                        \r\n                                        ,   [uPerformedBy] UNIQUEIDENTIFIER NULL\r\n                                        ,   [dtPerformed] DATETIME NULL            \r\n                                        )");
			}
		}

		protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql
		{
			get
			{
				// PK_tblSettings covers sType and uTarget together, so a setting is addressed by
				// that pair. Global settings written by the helpers below use Guid.Empty as the
				// target.
				return new List<DbCreateTableIndex>(1)
				{
					new DbCreateTableIndex(TableName, "PK_tblSettings", "\r\n                                                [sType], [uTarget]\r\n                                        ")
				};
			}
		}

		protected override IEnumerable<DbTableRevision> GetTableRevisions
		{
			get
			{
				List<DbTableRevision> revisions = new List<DbTableRevision>(2);
				revisions.Add(new DbAddTableColumn(15, TableName, "sEncryptionKey", "NVARCHAR(max) NULL"));
				// The index text is the same as in GetTableIndexesSql, so the revision and the
				// create path describe one two-column index.
				revisions.Add(new DbCreateTableIndex(24, TableName, "PK_tblSettings", "\r\n                                                [sType], [uTarget]\r\n                                        "));
				return revisions;
			}
		}

		protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
		{
			return TryCreateTriggerIfNotExists(dbClient, SettingType.GLOBALPROPERTIES);
		}

		/// <summary>
		/// Returns the lookup result unchanged when the read fails or reports records, so a repeat
		/// call for the same type leaves an existing row alone. TryUpdateTrigger runs for that type
		/// only when the read succeeds and finds nothing.
		/// </summary>
		internal static Result TryCreateTriggerIfNotExists(IDbClient dbClient, SettingType settingType)
		{
			Setting setting;
			Result result = SettingDataAccess.TryGetSetting(dbClient, settingType, Guid.Empty, out setting);
			if (!result || result.HasRecordsAffected)
			{
				return result;
			}
			return SettingDataAccess.TryUpdateTrigger(dbClient, settingType);
		}

		internal static Result TryCreateEncryptionKeyIfNotExists(IDbClient dbClient)
		{
			Setting setting;
			Result result = SettingDataAccess.TryGetSetting(dbClient, SettingType.ELROVAN_ENCRYPTION_KEY, Guid.Empty, out setting);
			if (!result || result.HasRecordsAffected)
			{
				return result;
			}
			// Builds a 32-byte (256-bit) key from the cryptographic random generator. The using
			// block disposes the generator before the key is stored.
			byte[] key = new byte[32];
			using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
			{
				random.GetBytes(key);
			}
			setting = new Setting();
			setting.Value = "create";
			setting.BinaryData = key;
			setting.Data1 = null;
			setting.Data2 = null;
			setting.SettingType = SettingType.ELROVAN_ENCRYPTION_KEY;
			// Target Guid.Empty matches the lookup above, so a later call finds this row and
			// returns early instead of creating a second key.
			setting.Target = Guid.Empty;
			return SettingDataAccess.TryAddNewSetting(dbClient, setting);
		}
	}
}
