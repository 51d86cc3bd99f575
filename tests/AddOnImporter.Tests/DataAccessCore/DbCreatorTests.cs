/*
 * Tests database creation on a MariaDB server. An admin client from TestDatabase runs
 * MySqlClientDbCreator, and the connection settings it returns open a second client as the new
 * login, which probes what that login may do. Each test builds a random name, creates the
 * database, and checks the result. A finally block then drops the database and the user through a
 * fresh admin client, so cleanup runs even when an assertion fails. The second test covers a login
 * name with an apostrophe, which the cleanup SQL has to double inside its quoted literal.
 */
using System;
using System.Collections.Generic;
using ELROVAN;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// Creating a database and its login on MariaDB with the product's MySQL database creator.
    /// </summary>
    public class DbCreatorTests
    {
        [Fact]
        public void CreatesTheDatabaseAndALoginThatOwnsOnlyIt()
        {
            // "amtest_" plus the first 12 of the 32 hex digits that the "N" format gives (no
            // hyphens) yields a 19-character name that differs per run. It serves as both the
            // database name and the login name.
            string name = "amtest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var properties = new CreateDbProperties
            {
                DatabaseName = name,
                LoginInformation = new DatabaseLoginInformation { UserName = name, Password = "Pw-Orbit-1".ToSecureString() }
            };
            var progress = new List<int>();
            try
            {
                using (var dba = TestDatabase.AdminClient())
                {
                    // The callback records every reported percentage, and the next assertions
                    // require the last one to be 100.
                    Result result = new MySqlClientDbCreator().TryCreateDatabase(dba, properties, (percent, info) => progress.Add(percent), out IConnectionSettings settings);
                    Assert.True(result, result.Error);
                    Assert.Equal(100, progress[progress.Count - 1]);
                    // Comparing two object arrays checks five settings fields in one assertion.
                    // GetPassword must return the plain password that went in.
                    Assert.Equal(new object[] { TestDatabase.Server, name, name, "Pw-Orbit-1", ELROVAN.DataAccess.DbType.MYSQL },
                        new object[] { settings.Server, settings.DatabaseName, settings.UserName, settings.GetPassword(), settings.DatabaseType });

                    using (var client = new MySqlClient(settings))
                    {
                        SqlDialectTests.Execute(client, "CREATE TABLE Owned (Id INT)");
                        // Creating a table while connected as the new login shows that the login
                        // can work inside its own database.
                        Assert.True(client.TryTableExists("Owned", out bool exists));
                        Assert.True(exists);
                        Assert.True(client.TryGetDatabaseNames(out List<string> visible));
                        Assert.Contains(name, visible);

                        using (var command = client.GetCommand())
                        {
                            command.CommandText = "CREATE DATABASE `" + name + "_other`";
                            // The new login must not be able to create a second database, so the
                            // test expects this statement to fail.
                            Assert.False(client.TryExecute(command, false));
                        }
                    }

                    // A second run with the same properties uses the overload without a progress
                    // callback. It must fail with exactly this message.
                    Result again = new MySqlClientDbCreator().TryCreateDatabase(dba, properties, out IConnectionSettings _);
                    Assert.False(again);
                    Assert.Equal(string.Format("Database {0} already exists.", name), again.Error);
                }
            }
            finally
            {
                // A fresh admin client is opened here because the first one is disposed by the
                // time this block runs, or it is left mid-failure.
                using (var dba = TestDatabase.AdminClient())
                {
                    SqlDialectTests.Execute(dba, "DROP DATABASE IF EXISTS `" + name + "`");
                    // The user is dropped at host '%', which is the host this cleanup expects the
                    // creator to have used.
                    SqlDialectTests.Execute(dba, "DROP USER IF EXISTS '" + name + "'@'%'");
                }
            }
        }

        [Fact]
        public void CreatesALoginWhoseNameHasAnApostrophe()
        {
            string name = "amtest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Substring(7) skips "amtest_", so the login becomes "o'neil_" followed by the same 12
            // hex digits.
            string login = "o'neil_" + name.Substring(7);
            var properties = new CreateDbProperties
            {
                DatabaseName = name,
                LoginInformation = new DatabaseLoginInformation { UserName = login, Password = "Pw-Orbit-1".ToSecureString() }
            };
            try
            {
                using (var dba = TestDatabase.AdminClient())
                {
                    Result result = new MySqlClientDbCreator().TryCreateDatabase(dba, properties, out IConnectionSettings settings);
                    Assert.True(result, result.Error);
                    using (var client = new MySqlClient(settings))
                    {
                        SqlDialectTests.Execute(client, "CREATE TABLE Owned (Id INT)");
                    }
                }
            }
            finally
            {
                using (var dba = TestDatabase.AdminClient())
                {
                    SqlDialectTests.Execute(dba, "DROP DATABASE IF EXISTS `" + name + "`");
                    // Doubling the apostrophe keeps the login name inside the single-quoted
                    // literal.
                    SqlDialectTests.Execute(dba, "DROP USER IF EXISTS '" + login.Replace("'", "''") + "'@'%'");
                }
            }
        }
    }
}
