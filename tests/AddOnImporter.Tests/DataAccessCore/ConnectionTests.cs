/*
 * Saves connection settings to the console registry key and reads them back, then drives the
 * datastore's client pool against a test MariaDB database. The pool tests hand out and take back
 * clients, begin a transaction after a disconnect, and refuse a wrong password or port. Where a
 * test calls Datastore.Initialize itself with settings of its own, TestDatabase is created without
 * initializing the datastore.
 */
using System;
using System.IO;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Updater;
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
    /// The console's connection settings in the registry, and connecting the datastore's client pool with them.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void SettingsAreSavedToAndReadFromTheRegistryWithThePasswordEncrypted()
        {
            var saved = new AmConnectionSettings("dbhost:3307", "amdb", "amuser", "S3cret-Pw".ToSecureString(), ELROVAN.DataAccess.DbType.MYSQL, true);
            // The last constructor argument comes back as ProtocolEncryption; Windows
            // authentication is not set and reads back false.
            Assert.True(saved.SaveToRegistry(Config.ConsoleRegistryKey, DataAccessHelper.ConsoleEncryptionKeyProvider));

            byte[] stored = RegistryOperations.GetBinary(Config.ConsoleRegistryKey, "DBPasswordEx");
            Assert.NotEmpty(stored);
            // The stored bytes are checked as text in any encoding, so the password must not
            // appear in plain form under any of them.
            Assert.DoesNotContain("S3cret-Pw", stored.GetStringEncodingAgnostic());

            AmConnectionSettings read = AmConnectionSettings.FromRegistry(Config.ConsoleRegistryKey, DataAccessHelper.ConsoleEncryptionKeyProvider);
            Assert.Equal(new object[] { "dbhost:3307", "amdb", "amuser", "S3cret-Pw", ELROVAN.DataAccess.DbType.MYSQL, true, false },
                new object[] { read.Server, read.DatabaseName, read.UserName, read.GetPassword(), read.DatabaseType, read.ProtocolEncryption, read.UseWindowsAuthentication });
        }
    
        [Fact]
        public void DatastorePoolHandsOutConnectedClientsAndTakesThemBack()
        {
            using (var db = new TestDatabase(withSchema: false, initializeDatastore: false))
            {
                // Initialize is given the test database's own settings, so the pool connects at
                // once.
                Assert.True(Datastore.Initialize(new AmConnectionSettings(db.Settings), DataAccessHelper.TableNameProvider));
                Assert.True(Datastore.IsConnected);

                Result result = ClientPool.TryGetClient(out IDbClient first);
                Assert.True(result, result.Error);
                Assert.Equal(db.Name, first.DatabaseName);
                // The session's current database, asked of the server itself, matches the client's
                // DatabaseName.
                Assert.Equal(db.Name, SqlDialectTests.Rows(first, "SELECT DATABASE()")[0][0]);
                Assert.True(ClientPool.TryGetClient(out IDbClient second));
                // A client that is still out of the pool is not handed out again, so the second
                // request gets another one.
                Assert.NotSame(first, second);

                IDbClient returned = first;
                // ReturnClient takes the variable by ref and clears it, so the caller cannot keep
                // using a pooled client; the next request gets that same instance back.
                ClientPool.ReturnClient(ref first);
                Assert.Null(first);
                Assert.True(ClientPool.TryGetClient(out IDbClient again));
                Assert.Same(returned, again);
                ClientPool.ReturnClient(ref again);
                ClientPool.ReturnClient(ref second);
            }
        }

        /// <summary>A client disconnected inside a nested transaction commits the next transaction begun on it.</summary>
        [Fact]
        public void TransactionAfterDisconnectingInsideANestedOneIsCommitted()
        {
            using (var db = new TestDatabase(withSchema: false))
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                Assert.True(ClientPool.TryGetClient(out IDbClient other));
                try
                {
                    SqlDialectTests.Execute(client, "CREATE TABLE Notes (Id INT NOT NULL PRIMARY KEY)");
                    Assert.True(client.TryBeginTransaction());
                    Assert.True(client.TryBeginTransaction());
                    // Two transactions are open when the connection drops.
                    client.Disconnect();

                    Assert.True(client.TryBeginTransaction());
                    SqlDialectTests.Execute(client, "INSERT INTO Notes VALUES (1)");
                    Assert.True(client.TryCommitTransaction());
                    // The other pooled session sees the row after a single commit, so the two
                    // levels begun before the disconnect no longer hold the insert inside a
                    // transaction.
                    Assert.Single(SqlDialectTests.Rows(other, "SELECT Id FROM Notes"));
                }
                finally
                {
                    ClientPool.ReturnClient(ref other);
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        [Theory]
        [InlineData(false, "Access denied")]
        [InlineData(true, "Unable to connect")]
        public void WrongPasswordOrServerIsRefusedWithAnError(bool wrongServer, string error)
        {
            using (var db = new TestDatabase(withSchema: false, initializeDatastore: false))
            {
                // A wrong server is the right host with port 1, and a wrong password is the real
                // one with "wrong-" in front.
                var settings = new AmConnectionSettings(wrongServer ? db.Settings.Server + ":1" : db.Settings.Server, db.Name, db.UserName,
                    (wrongServer ? db.Password : "wrong-" + db.Password).ToSecureString(), ELROVAN.DataAccess.DbType.MYSQL, false);
                Assert.True(Datastore.Initialize(settings, DataAccessHelper.TableNameProvider));

                // Initialize succeeds even with bad settings. The failure shows in IsConnected and
                // then in TryGetClient, which gives a null client and the server's error text.
                Assert.False(Datastore.IsConnected);
                Result result = ClientPool.TryGetClient(out IDbClient client);
                Assert.False(result);
                Assert.Null(client);
                Assert.Contains(error, result.Error);
                Assert.NotEmpty(result.Error);
            }
        }
    }
}
