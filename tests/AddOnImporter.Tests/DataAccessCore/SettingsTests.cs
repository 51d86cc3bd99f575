/*
 * Checks SettingDataAccess and the database level against a TestDatabase that has the product
 * schema. The first test saves a global setting and reads it back. It then overwrites the setting
 * with a value and XML data through a pooled client, verifies the stored row and that the
 * NOTIFYCHANGEDISPATCHER setting changed, and finally deletes it. The second test sets the level
 * twice through the schema's DbLevel table, reads it back each time through DbLevelDataAccess, and
 * expects a single dbinfo row.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;
using DbLevelTable = ELROVAN.AutomationManager.DataAccess.Tables.Tables.DbLevel;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// The global settings store (view Setting) and the database level (dbinfo) on MariaDB.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void GlobalSettingIsAddedUpdatedWithDataAndDeletedAndTriggersTheDispatcher()
        {
            using (var db = new TestDatabase())
            {
                Result result = SettingDataAccess.TrySaveGlobalSetting(SettingType.GLOBALSCHEDULEGUID, "first");
                Assert.True(result, result.Error);
                // HasRecordsAffected is what separates a found row from a successful read that
                // found nothing (see the read after the delete).
                result = SettingDataAccess.TryGetGlobalSetting(SettingType.GLOBALSCHEDULEGUID, out Setting setting);
                Assert.True(result.HasRecordsAffected, result.Error);
                Assert.Equal("first", setting.Value);
                // Captures the dispatcher value before the data save so the client block can show
                // that the save changed it.
                Assert.True(SettingDataAccess.TryGetGlobalSetting(SettingType.NOTIFYCHANGEDISPATCHER, out Setting trigger).HasRecordsAffected);

                var data = new XmlDocument();
                // The non-ASCII character checks that the XML round-trips unchanged through Data1
                // as OuterXml.
                data.LoadXml("<schedule days=\"Mo Tu\">jöb</schedule>");
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Guid.Empty is the identifier passed for this setting in this save, in the
                    // read that follows and in the delete.
                    result = SettingDataAccess.TrySaveSetting(client, SettingType.GLOBALSCHEDULEGUID, "second", data, Guid.Empty);
                    Assert.True(result, result.Error);
                    Assert.True(SettingDataAccess.TryGetSetting(client, SettingType.GLOBALSCHEDULEGUID, Guid.Empty, true, out setting).HasRecordsAffected);
                    Assert.Equal("second", setting.Value);
                    Assert.Equal(data.OuterXml, setting.Data1);
                    Assert.NotEqual(Guid.Empty, setting.RowGuid);
                    // A five-minute window tolerates clock difference between the database server
                    // and the test machine.
                    Assert.True(Math.Abs((setting.CurrentUTCDateTime - DateTime.UtcNow).TotalMinutes) < 5);
                    Assert.True(SettingDataAccess.TryGetGlobalSetting(client, SettingType.NOTIFYCHANGEDISPATCHER, out Setting triggered));
                    // Saving the setting must have changed the dispatcher value.
                    Assert.NotEqual(trigger.Value, triggered.Value);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }

                Assert.True(SettingDataAccess.TryDeleteSetting(SettingType.GLOBALSCHEDULEGUID, Guid.Empty));
                // After the delete the read still succeeds, but it reports no record and an empty
                // Value.
                result = SettingDataAccess.TryGetGlobalSetting(SettingType.GLOBALSCHEDULEGUID, out setting);
                Assert.True(result);
                Assert.False(result.HasRecordsAffected);
                Assert.Equal(string.Empty, setting.Value);
            }
        }

        [Fact]
        public void LevelSetByTheSchemaManagerIsTheLevelRead()
        {
            using (var db = new TestDatabase())
            {
                // A freshly built schema reads level 0.
                Assert.True(DbLevelDataAccess.TryGetCurrentDbLevel(out int level));
                Assert.Equal(0, level);

                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Setting two values in a row shows that the second call changes the stored
                    // level.
                    foreach (int newLevel in new[] { 69, 70 })
                    {
                        Result result = DbLevelTable.TrySetCurrentDbLevel(client, newLevel);
                        Assert.True(result, result.Error);
                        Assert.True(DbLevelDataAccess.TryGetCurrentDbLevel(client, out level));
                        Assert.Equal(newLevel, level);
                    }
                    // Exactly one dbinfo row remains, so the set updates its row rather than
                    // adding one.
                    Assert.Single(SqlDialectTests.Rows(client, "SELECT dblevel FROM dbinfo"));
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }
    }
}
