/*
 * Runs the table manager and individual table definitions against a MariaDB test database from
 * TestDatabase, which supplies the datastore's client pool. Each test takes a pooled client and
 * returns it in a finally block, so a failed assertion does not keep the client out of the pool.
 * The schema check is observed through a static progress event. The move test builds its own small
 * tables in a database without the shipped schema, so only the move logic is exercised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.AutomationManager.Enums;
using MasterJob = ELROVAN.AutomationManager.DataAccess.Tables.Tables.MasterJob;
using JobStatsHistory = ELROVAN.AutomationManager.DataAccess.Tables.Tables.JobStatsHistory;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// The AM schema manager: checking the tables and moving a finished master job to history.
    /// </summary>
    public class AmSchemaTests
    {
        /// <summary>
        /// The AM table definitions come from several products; the first one MariaDB refuses (a DB2 identity
        /// column, a T-SQL index option...) ends the check. The tables before it are created, the error is reported
        /// and the database level is not raised.
        /// </summary>
        [Fact]
        public void CheckTablesCreatesTablesUntilADefinitionFailsAndKeepsTheLevel()
        {
            using (var db = new TestDatabase())
            {
                // Every progress event is collected, so the created tables and the final error can
                // be read from them afterwards.
                var events = new List<DbProgressEventArgs>();
                EventHandler<DbProgressEventArgs> onProgress = (sender, e) => events.Add(e);
                // The event is static, so the handler is removed in finally; if it stayed attached
                // it would keep collecting events from later tests.
                DbTableManager.CheckTablesProgress += onProgress;
                Result result;
                try
                {
                    result = DbTableManager.TryCheckTables();
                }
                finally
                {
                    DbTableManager.CheckTablesProgress -= onProgress;
                }

                Assert.False(result);
                // The error the check returns is the text of the last error-level progress event.
                Assert.Equal(result.Error, events.Last(e => e.Severity == DbProgressSeverity.Error).Info);
                // Table names are the third word of each "Creating table" message with the
                // trailing full stop trimmed: "Creating table tblX." splits into three words and
                // gives tblX.
                List<string> created = events.Where(e => e.Info.StartsWith("Creating table ")).Select(e => e.Info.Split(' ')[2].TrimEnd('.')).ToList();
                // The last table the check tried to create is the one named in the error.
                Assert.Contains(created.Last(), result.Error);

                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Every created table except the last must exist; the last is the one whose
                    // definition failed.
                    foreach (string table in created.Take(created.Count - 1))
                        Assert.True(client.TryTableExists(table, out bool exists) && exists, table);
                    Assert.True(DbLevelDataAccess.TryGetCurrentDbLevel(client, out int level));
                    Assert.Equal(0, level);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        /// <summary>The master job table's definition (MySQL dialect, NOT NULL columns with defaults such as '').</summary>
        [Fact]
        public void MasterJobTableIsCreatedFromItsDefinitionWithItsDefaults()
        {
            using (var db = new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    SqlDialectTests.Execute(client, "DROP TABLE tblMasterJob"); // the shipped schema's table, not this definition's
                    Result result = new MasterJob().TryCreateTable(client);
                    Assert.True(result, result.Error);
                    // Only the key and the name are given, so every other column takes its
                    // definition's default.
                    SqlDialectTests.Execute(client, "INSERT INTO tblMasterJob (MasterJobId, Name) VALUES ('" + Guid.NewGuid() + "', 'job')");
                    var row = Assert.Single(SqlDialectTests.Rows(client, "SELECT Description, StatusCode, SchedulingOptions FROM tblMasterJob"));
                    // The defaults read back as text: an empty description, a status code of "10"
                    // and the RunForever scheduling option.
                    Assert.Equal(new object[] { "", "10", "RunForever" }, row);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        /// <summary>A master job table at level 38 is upgraded through revision 39 (MySQL column changes).</summary>
        [Fact]
        public void MasterJobTableIsUpgradedThroughRevision39()
        {
            using (var db = new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    SqlDialectTests.Execute(client, "DROP TABLE tblMasterJob");
                    Result result = new MasterJob().TryCreateTable(client);
                    Assert.True(result, result.Error);
                    // The upgrade from level 38 runs on a freshly created table, and only its
                    // success is checked, not the resulting columns.
                    result = new MasterJob().TryUpdateTable(client, 38);
                    Assert.True(result, result.Error);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        /// <summary>The job statistics history table's definition with its indexes, the first on its key columns.</summary>
        [Fact]
        public void JobStatsHistoryTableIsCreatedWithItsIndexes()
        {
            using (var db = new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    SqlDialectTests.Execute(client, "DROP TABLE tblJobStatsHistory"); // the shipped schema's table, not this definition's
                    Result result = new JobStatsHistory().TryCreateTable(client);
                    Assert.True(result, result.Error);
                    // The index on the key columns is named after the table with a _PK suffix.
                    Assert.True(client.TryIndexExists("tblJobStatsHistory", "tblJobStatsHistory_PK", out bool exists) && exists);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        [Fact]
        public void FinishedMasterJobIsMovedToHistoryWithItsFinishStatus()
        {
            // The move methods take table and column names as arguments, so this test creates its
            // own active and history tables instead of using the shipped schema.
            using (var db = new TestDatabase(withSchema: false))
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Each active and history pair shares one layout, so the column list passed to
                    // the move methods fits both tables.
                    foreach (string table in new[] { "mj", "mj_history" })
                        SqlDialectTests.Execute(client, "CREATE TABLE " + table + " (masterjob_id CHAR(36) NOT NULL PRIMARY KEY, name VARCHAR(50), status INT, " +
                                                        "startDateTime DATETIME NULL, finishDateTime DATETIME NULL)");
                    foreach (string table in new[] { "jobs", "jobs_history" })
                        SqlDialectTests.Execute(client, "CREATE TABLE " + table + " (masterjob_id CHAR(36) NOT NULL, jobnum INT NOT NULL, PRIMARY KEY (masterjob_id, jobnum))");
                    Guid finished = Guid.NewGuid(), running = Guid.NewGuid();
                    // Only the finished job has a finish time; the running job, with its one job
                    // row, must be left untouched by both moves.
                    SqlDialectTests.Execute(client, string.Format("INSERT INTO mj VALUES ('{0}', 'finished', 1, UTC_TIMESTAMP(), UTC_TIMESTAMP()), " +
                                                                  "('{1}', 'running', 1, UTC_TIMESTAMP(), NULL)", finished, running));
                    SqlDialectTests.Execute(client, string.Format("INSERT INTO jobs VALUES ('{0}', 1), ('{0}', 2), ('{1}', 1)", finished, running));

                    // Job rows move first, by master job id: both rows of the finished job go to
                    // jobs_history, and the running job's single row stays in jobs.
                    Result result = DbTableManager.TryMoveDataByMasterJobId(client, "jobs", "jobs_history", "masterjob_id, jobnum", finished);
                    Assert.True(result, result.Error);
                    // The master job row then moves with the status passed in. In history it reads
                    // Completed, and its start and finish times come out NULL although the active
                    // row had both.
                    result = DbTableManager.TryMoveMasterJobFromActiveToHistoryAndFinish(client, "mj", "mj_history",
                        "masterjob_id, name, status, startDateTime, finishDateTime", finished, JobStatusType.Completed, true);
                    Assert.True(result, result.Error);

                    Assert.Equal(new[] { "running" }, SqlDialectTests.Rows(client, "SELECT name FROM mj").Select(r => (string)r[0]));
                    var history = Assert.Single(SqlDialectTests.Rows(client, "SELECT name, status, startDateTime, finishDateTime FROM mj_history"));
                    Assert.Equal(new object[] { "finished", (int)JobStatusType.Completed, DBNull.Value, DBNull.Value }, history);
                    Assert.Equal(2, SqlDialectTests.Rows(client, "SELECT jobnum FROM jobs_history").Count);
                    Assert.Single(SqlDialectTests.Rows(client, "SELECT jobnum FROM jobs"));

                    // moved again (a retry after a lost connection): the duplicate key is no error, the rows stay
                    SqlDialectTests.Execute(client, string.Format("INSERT INTO jobs VALUES ('{0}', 1)", finished));
                    // At this point jobs holds the running job's row and the re-inserted one, so a
                    // count of 2 shows the second move left that copy in place while still
                    // returning success.
                    result = DbTableManager.TryMoveDataByMasterJobId(client, "jobs", "jobs_history", "masterjob_id, jobnum", finished);
                    Assert.True(result, result.Error);
                    Assert.Equal(2, SqlDialectTests.Rows(client, "SELECT jobnum FROM jobs").Count);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }
    }
}
