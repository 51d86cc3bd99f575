/*
 * Pins one pooled MariaDB session to a fixed UTC instant, then checks that the central time comes
 * from that session and that the cached copy advances with the local clock. A second test breaks
 * the connection to show the cache falls back to the system clock.
 * Singleton<CachedDbDateTime>.Reset before each read makes the cache start over instead of keeping
 * a value from an earlier test.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Time;
using ELROVAN.AutomationManager.Updater.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;
using AmConnectionSettings = ELROVAN.AutomationManager.DataAccess.ConnectionSettings;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// The central (database server) UTC clock and its cached copy that runs on with the local tick count.
    /// </summary>
    public class CentralTimeTests
    {
        /// <summary>
        /// This is the instant the server session's clock is set to; it has whole seconds, so it
        /// passes through UNIX_TIMESTAMP and SET timestamp unchanged.
        /// </summary>
        private static readonly DateTime ServerNow = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        [Fact]
        public void CentralTimeIsTheDatabaseServersAndTheCacheRunsOnFromIt()
        {
            using (var db = new TestDatabase(withSchema: false))
            {
                // the pooled client's session gets a server clock of its own (MariaDB: SET timestamp)
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                // UNIX_TIMESTAMP reads its text in the session time zone, so the offset of NOW
                // over UTC is added back: in a zone two hours ahead it subtracts 7200 seconds, and
                // the offset adds 7200 again.
                SqlDialectTests.Execute(client, "SET timestamp = UNIX_TIMESTAMP('" + ServerNow.ToString("yyyy-MM-dd HH:mm:ss") + "') + " +
                                                "TIMESTAMPDIFF(SECOND, UTC_TIMESTAMP(), NOW())");
                // Returning the client puts this pinned session back into the pool, where the time
                // lookup can take it.
                ClientPool.ReturnClient(ref client);

                Result result = TimeManager.TryGetCentralUtcDateTime(out DateTime central);
                Assert.True(result, result.Error);
                Assert.Equal(ServerNow, central);
                Assert.Equal(DateTimeKind.Utc, central.Kind);

                Singleton<CachedDbDateTime>.Reset();
                DateTime cached = CachedDbDateTime.Instance;
                Assert.InRange(cached, ServerNow, ServerNow.AddSeconds(10));
                System.Threading.Thread.Sleep(300);
                // SET timestamp freezes the server clock, so a cache that is at least 250 ms
                // further on after a 300 ms sleep has advanced on the local tick count.
                Assert.InRange(CachedDbDateTime.Instance.Value, cached.AddMilliseconds(250), cached.AddSeconds(10));
            }
        }

        [Fact]
        public void WithoutTheDatabaseTheCacheStartsFromTheSystemClock()
        {
            using (var db = new TestDatabase(withSchema: false, initializeDatastore: false))
            {
                Assert.True(Datastore.Initialize(new AmConnectionSettings(db.Settings.Server, db.Name, db.UserName,
                    "wrong".ToSecureString(), ELROVAN.DataAccess.DbType.MYSQL, false), DataAccessHelper.TableNameProvider));
                // The wrong password still lets Initialize succeed, but the time lookup then fails
                // and yields DateTime.MinValue.
                Assert.False(TimeManager.TryGetCentralUtcDateTime(out DateTime central));
                Assert.Equal(DateTime.MinValue, central);

                Singleton<CachedDbDateTime>.Reset();
                DateTime before = DateTime.UtcNow;
                DateTime cached = CachedDbDateTime.Instance;
                Assert.InRange(cached, before, DateTime.UtcNow.AddSeconds(1));
            }
        }
    }
}
