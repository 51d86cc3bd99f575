/*
 * Gives each test its own MariaDB database and login: the constructor creates both through an
 * admin connection, optionally runs the shipped schema script and points the static Datastore at
 * the new database, and Dispose drops them again. Settings, returned by the creator, connect as
 * the new login and are what RunScript uses. Instances belong in using blocks, so the database and
 * login are dropped when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests
{
    /// <summary>
    /// A fresh MariaDB database for a test, created with the product's own MySQL database creator (database and login)
    /// and loaded with the schema that ships with the program (ELROVAN/AutomationManager/DataAccess/Schema/mysql.sql).
    /// The server is the one .ci/run starts: AM_TEST_DB_SERVER (127.0.0.1), AM_TEST_DB_USER / AM_TEST_DB_PASSWORD (amtest).
    /// </summary>
    internal sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// The three server values are read once, when the class is first used.
        /// </summary>
        public static readonly string Server = Environment.GetEnvironmentVariable("AM_TEST_DB_SERVER") ?? "127.0.0.1";
        public static readonly string AdminUser = Environment.GetEnvironmentVariable("AM_TEST_DB_USER") ?? "amtest";
        public static readonly string AdminPassword = Environment.GetEnvironmentVariable("AM_TEST_DB_PASSWORD") ?? "amtest";

        public string Name { get; }
        public string UserName { get; }
        public string Password { get; }
        public IConnectionSettings Settings { get; }

        public TestDatabase(bool withSchema = true, bool initializeDatastore = true)
        {
            // An "N" formatted Guid is 32 hex digits without hyphens; its first 12 give names of
            // 19 characters, "amtest_" plus 12 hex digits, and the login gets the same name.
            Name = "amtest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            UserName = Name;
            Password = "Pw-" + Guid.NewGuid().ToString("N").Substring(0, 12);

            using (var dba = AdminClient())
            {
                var properties = new CreateDbProperties
                {
                    DatabaseName = Name,
                    LoginInformation = new DatabaseLoginInformation { UserName = UserName, Password = Password.ToSecureString() }
                };
                // Result is used as a bool by Assert.True; on failure the test stops with the
                // creator's error text and Settings stays unset.
                Result result = new MySqlClientDbCreator().TryCreateDatabase(dba, properties, out IConnectionSettings settings);
                Assert.True(result, result.Error);
                Settings = settings;
            }

            if (withSchema)
                RunScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ELROVAN", "AutomationManager", "DataAccess", "Schema", "mysql.sql")));
            if (initializeDatastore)
                Assert.True(Datastore.Initialize(Settings, new ELROVAN.AutomationManager.DataAccess.TableNameProvider()));
        }

        public static MySqlClient AdminClient()
        {
            var client = new MySqlClient(new DbConnectionSettings(Server, string.Empty, AdminUser, AdminPassword.ToSecureString(), DbType.MYSQL, false));
            Result result = client.TryConnect();
            Assert.True(result, result.Error);
            return client;
        }

        /// <summary>Runs the statements of a script (separated by ';' at the end of a line) on this database.</summary>
        public void RunScript(string script)
        {
            using (var client = new MySqlClient(Settings))
            {
                // Example: "-- note\nCREATE TABLE t (a INT);\nINSERT INTO t VALUES (1);\n" splits
                // at each ";\n" into "-- note\nCREATE TABLE t (a INT)" and "INSERT INTO t VALUES
                // (1)", the comment line is dropped, and two statements run. A ';' in the middle
                // of a line does not split, and pieces left empty or holding only ";" are skipped.
                foreach (var statement in script.Split(new[] { ";\n", ";\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(s => string.Join("\n", s.Split('\n').Where(l => !l.TrimStart().StartsWith("--"))).Trim())
                             .Where(s => s.Length > 0 && s != ";"))
                {
                    var command = client.GetCommand();
                    // The last statement of a script without a final newline still ends in ';',
                    // which is cut here.
                    command.CommandText = statement.TrimEnd(';');
                    Result result = client.TryExecute(command);
                    // The failing statement's text is part of the message.
                    Assert.True(result, statement + ": " + result.Error);
                }
            }
        }

        public void Dispose()
        {
            // the connections of this database's pools are no use once it is dropped
            MySqlConnector.MySqlConnection.ClearAllPools();
            using (var dba = AdminClient())
            {
                // The database goes first, then the login made for it, addressed as the user at
                // host '%'.
                foreach (var sql in new[] { "DROP DATABASE IF EXISTS `" + Name + "`", "DROP USER IF EXISTS '" + UserName + "'@'%'" })
                {
                    var command = dba.GetCommand();
                    command.CommandText = sql;
                    dba.TryExecute(command);
                }
            }
        }
    }
}
