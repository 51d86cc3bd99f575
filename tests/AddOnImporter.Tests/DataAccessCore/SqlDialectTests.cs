/*
 * Runs the MySQL client's SQL helpers and T-SQL mapping against MariaDB. Rows and Execute are
 * helpers that the other test classes also use. Each runs one statement through a command from the
 * given client and fails the test with the SQL and the error text. The tests cover generated TOP,
 * date and bit-operator SQL on a scratch table, product statements written in T-SQL form
 * (bracketed names, WITH (NOLOCK)) for the audit log, and tasklet columns whose names contain type
 * names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// The vendor dialect (syntax helpers) and the T-SQL mapping of the MySQL client, run on MariaDB.
    /// </summary>
    public class SqlDialectTests
    {
        /// <summary>
        /// Reads every row into an object array, one element per column, and closes the reader
        /// through the client before the command is disposed.
        /// </summary>
        internal static List<object[]> Rows(IDbClient client, string sql)
        {
            var rows = new List<object[]>();
            using (IDbCommand command = client.GetCommand())
            {
                command.CommandText = sql;
                Result result = client.TryExecuteReader(command, out IDataReader reader);
                Assert.True(result, sql + ": " + result.Error);
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                client.CloseReader(ref reader);
            }
            return rows;
        }

        internal static void Execute(IDbClient client, string sql)
        {
            using (IDbCommand command = client.GetCommand())
            {
                command.CommandText = sql;
                Result result = client.TryExecute(command);
                Assert.True(result, sql + ": " + result.Error);
            }
        }

        [Fact]
        public void SyntaxHelpersTopDateAndBitOperatorsRunOnMariaDb()
        {
            using (var db = new TestDatabase(withSchema: false))
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Row 1 is 3 days old with flags 5. Row 2 is 2 hours old with flags 6. Row 3
                    // is stamped now with flags 3.
                    Execute(client, "CREATE TABLE Stamps (Id INT NOT NULL PRIMARY KEY, Flags INT NOT NULL, Stamp DATETIME NOT NULL)");
                    Execute(client, "INSERT INTO Stamps VALUES (1, 5, DATE_SUB(UTC_TIMESTAMP(), INTERVAL 3 DAY)), " +
                                    "(2, 6, DATE_SUB(UTC_TIMESTAMP(), INTERVAL 2 HOUR)), (3, 3, UTC_TIMESTAMP())");

                    // TOP through LIMIT, newest first; date diff in hours against the server's UTC time
                    string older = client.GetUTCDateDiffSql("Stamp", DbOperatorType.GreaterThan, 1, DbIntervalType.Hour);
                    var top = Rows(client, client.GetTopSelectSql(1, "Id", "Stamps", older, "Stamp DESC"));
                    // With a limit of one, only row 2 comes back.
                    Assert.Equal(2, Convert.ToInt32(Assert.Single(top)[0]));

                    // date add: three days after the oldest stamp is about now
                    string added = client.GetDateAddSql("Stamp", DbIntervalType.Day, 3);
                    // Adding 3 days to each stamp puts only row 1 within five minutes of now.
                    Assert.Single(Rows(client, "SELECT Id FROM Stamps WHERE ABS(TIMESTAMPDIFF(MINUTE, " + added + ", UTC_TIMESTAMP())) < 5"));

                    ISqlSyntaxHelper syntax = SqlSyntaxHelperFactory.Create(ELROVAN.DataAccess.DbType.MYSQL, client);
                    // AND with 4 turns flags 5, 6, 3 into 4, 4, 0. OR with 8 turns them into 13,
                    // 14, 11.
                    var bits = Rows(client, "SELECT " + syntax.BitAND("Flags", "4") + ", " + syntax.BitOR("Flags", "8") + " FROM Stamps ORDER BY Id");
                    Assert.Equal(new long[] { 4, 4, 0 }, bits.ConvertAll(r => Convert.ToInt64(r[0])));
                    Assert.Equal(new long[] { 13, 14, 11 }, bits.ConvertAll(r => Convert.ToInt64(r[1])));

                    // Rows 1 and 2 are about 4320 and 120 minutes old, so both pass "> 60" and
                    // fall within the limit of 2. Row 3 is the only one left.
                    Execute(client, syntax.TopDelete(2, "Stamps", "Id", syntax.DateDiff(DbIntervalType.Minute, "Stamp", syntax.CurrentUtcDateTimeFunction()) + " > 60"));
                    Assert.Single(Rows(client, "SELECT Id FROM Stamps"));
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        [Fact]
        public void AuditTrailInSchemaAuditIsWrittenAndDeletedInTheSameDatabase()
        {
            using (var db = new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    Guid agentId = Guid.NewGuid();
                    Result result = AuditsDataAccess.TryInsertAudit(client, AuditClass.AgentSnapshotDetected, agentId.ToString(), "agent",
                        AuditAction.Other, "snapshot detected", "agent");
                    Assert.True(result, result.Error);
                    Assert.True(AuditsDataAccess.TryInsertAudit(client, AuditClass.AgentSnapshotDetected, Guid.NewGuid().ToString(), "other agent",
                        AuditAction.Other, "snapshot detected", "agent"));
                    // This count is written in T-SQL form with a schema-qualified bracketed name
                    // and a table hint, and it must run on MariaDB.
                    Assert.Equal(2L, Convert.ToInt64(Rows(client, "SELECT COUNT(*) FROM [Audit].[Log] WITH (NOLOCK)")[0][0]));

                    // Deletes only the trail of agentId. The row for the other agent must survive.
                    result = AuditsDataAccess.TryDeleteSnapshotDetectedAuditTrailForAgent(client, agentId);
                    Assert.True(result, result.Error);
                    var left = Assert.Single(Rows(client, "SELECT [Audit].[Log].[ObjectDescription] FROM [Audit].[Log]"));
                    Assert.Equal("other agent", left[0]);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }
    
        /// <summary>
        /// Type names the mapping translates (XML) are words of their own, not part of a column or parameter name
        /// (settingsXML, @settingsXML): a tasklet is saved and read back.
        /// </summary>
        [Fact]
        public void TaskletColumnsNamedAfterTypesAreKept()
        {
            using (var db = new TestDatabase())
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // The byte array must come back unchanged.
                    var tasklet = new TaskletEntity { Identifier = Guid.NewGuid(), Name = "Copy file", Enabled = true, EncodedContent = new byte[] { 1, 2, 3 } };
                    tasklet.Settings = new XmlDocument();
                    tasklet.Settings.LoadXml("<settings source=\"a.txt\"/>");
                    Result result = TaskletsDataAccess.TrySaveTasklet(client, tasklet);
                    Assert.True(result, result.Error);

                    result = TaskletsDataAccess.TryGetTaskletEntities(client, true, out var tasklets);
                    Assert.True(result, result.Error);
                    // Assert.Single relies on the fresh database holding no other tasklet.
                    Assert.Equal(tasklet.Settings.OuterXml, Assert.Single(tasklets).Settings.OuterXml);
                    Assert.Equal(new byte[] { 1, 2, 3 }, tasklets[0].EncodedContent);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }
    }
}
