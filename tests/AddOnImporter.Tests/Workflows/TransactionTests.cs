/*
 * Tests how TransactionProcessor passes transactions to their handlers or to a queue. Trigger
 * reads a global setting and returns null when no row exists, and the tests treat that null as
 * proof that no handler ran. Process runs a single transaction under a chosen strategy, borrowing
 * a pooled client only when the caller passes none. The strategy theory installs a RecordingQueue
 * in the processor's static queue slot and uses either a reachable or an unreachable client, then
 * checks the result, the setting and the queue. The last test counts the known transactions and
 * handlers and round-trips a FinishMasterJobTransaction through its XML.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Transactions.Core;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>
    /// Transactions reach their handler through the factory's [TransactionHandler] map; the strategies decide between
    /// processing now and the transaction queue.
    /// </summary>
    public class TransactionTests
    {
        /// <summary>
        /// Accepts every transaction and keeps them in arrival order, so a test can compare exactly
        /// what the processor queued.
        /// </summary>
        private sealed class RecordingQueue : ITransactionQueue
        {
            public readonly List<BaseTransaction> Queued = new List<BaseTransaction>();
            public Result TryAddTransaction(BaseTransaction transaction) { Queued.Add(transaction); return Result.OKResult; }
        }

        private static string Trigger(SettingType trigger)
        {
            Assert.True(ClientPool.TryGetClient(out IDbClient client));
            try
            {
                Result result = SettingDataAccess.TryGetGlobalSetting(client, trigger, out Setting setting);
                Assert.True(result, result.Error);
                // A successful read that affects no records means the setting was never written,
                // and that case yields null.
                return result.HasRecordsAffected ? setting.Value : null;
            }
            finally { ClientPool.ReturnClient(ref client); }
        }

        private static Result Process(ITransactionProcessStrategy strategy, BaseTransaction transaction, IDbClient client = null)
        {
            // Only a client borrowed here is returned to the pool; a client the caller passes in
            // stays the caller's to dispose.
            bool pooled = client == null;
            if (pooled)
                Assert.True(ClientPool.TryGetClient(out client));
            try { return TransactionProcessor.TryProcessTransaction(client, transaction, strategy); }
            finally { if (pooled) ClientPool.ReturnClient(ref client); }
        }

        [Fact]
        public void UpdateTriggerIsHandledBySavingANewTriggerValue()
        {
            using (new TestDatabase())
            {
                Result result = Process(TransactionProcessor.ProcessOnlyStrategy, new UpdateTriggerTransaction(SettingType.AGENTCHANGEDGUID));

                Assert.True(result, result.Error);
                string first = Trigger(SettingType.AGENTCHANGEDGUID);
                // The handler stores the trigger as a GUID string.
                Assert.True(Guid.TryParse(first, out _), first);

                Assert.True(Process(TransactionProcessor.ProcessOnlyStrategy, new UpdateTriggerTransaction(SettingType.AGENTCHANGEDGUID)));
                // Each run writes a fresh value, so two runs leave different values behind.
                Assert.NotEqual(first, Trigger(SettingType.AGENTCHANGEDGUID));
                // Updating one trigger leaves the other setting unwritten.
                Assert.Null(Trigger(SettingType.GLOBALSCHEDULEGUID));
            }
        }

        public static IEnumerable<object[]> Strategies()
        {
            // strategy, database reachable, processed, queued
            yield return new object[] { "ProcessOnly", true, true, false };
            // ProcessOnly with no database connection neither processes nor queues, so its result
            // is false.
            yield return new object[] { "ProcessOnly", false, false, false };
            yield return new object[] { "ProcessOrQueue", true, true, false };
            // ProcessOrQueue falls back to the queue when processing fails, and that still counts
            // as success.
            yield return new object[] { "ProcessOrQueue", false, false, true };
            // QueueOnly queues even though the database is reachable.
            yield return new object[] { "QueueOnly", true, false, true };
            yield return new object[] { "ProcessTransactionQueue", true, true, false };
        }

        [Theory]
        [MemberData(nameof(Strategies))]
        public void StrategyProcessesOrQueues(string strategyName, bool reachable, bool processed, bool queued)
        {
            // The strategy is taken by reflection from a static property named after the strategy
            // plus "Strategy", so renaming a property makes GetProperty return null and the test
            // throw.
            var strategy = (ITransactionProcessStrategy)typeof(TransactionProcessor).GetProperty(strategyName + "Strategy").GetValue(null);
            var queue = new RecordingQueue();
            // The second client reuses the test database name and credentials with ":1" appended
            // to the server and stands in as the unreachable case.
            using (var db = new TestDatabase())
            using (var unreachable = new MySqlClient(new DbConnectionSettings(TestDatabase.Server + ":1", db.Name, db.UserName, db.Password.ToSecureString(), DbType.MYSQL, false)))
            {
                // The queue is static state on TransactionProcessor, so the finally block clears
                // it to keep other tests running without a queue.
                TransactionProcessor.SetTransactionQueue(queue);
                try
                {
                    var transaction = new UpdateTriggerTransaction(SettingType.GLOBALSCHEDULEGUID);
                    Result result = Process(strategy, transaction, reachable ? null : unreachable);

                    // The result is true if either outcome happened; for example, ProcessOrQueue
                    // while unreachable gives false and true, so the result is true.
                    Assert.Equal(processed || queued, (bool)result);
                    Assert.Equal(processed, Trigger(SettingType.GLOBALSCHEDULEGUID) != null);
                    // The queue must hold exactly this one transaction or nothing.
                    Assert.Equal(queued ? new[] { transaction } : new BaseTransaction[0], queue.Queued);
                }
                finally
                {
                    TransactionProcessor.SetTransactionQueue(null);
                }
            }
        }

        [Fact]
        public void WithoutAQueueQueueOnlyProcessesAtOnce()
        {
            using (new TestDatabase())
            {
                // With no queue installed, QueueOnly processes at once and still returns success.
                Assert.True(Process(TransactionProcessor.QueueOnlyStrategy, new UpdateTriggerTransaction(SettingType.GLOBALSCHEDULEGUID)));
                Assert.NotNull(Trigger(SettingType.GLOBALSCHEDULEGUID));
            }
        }

        [Fact]
        public void EveryTransactionHasItsHandlerAndSurvivesItsXml()
        {
            // The HashSet drops duplicates, so this checks for nine distinct transaction types and
            // nine distinct handler types.
            Assert.Equal(9, new HashSet<Type>(TransactionHandlerFactory.KnownTransactions).Count);
            Assert.Equal(9, new HashSet<Type>(TransactionHandlerFactory.KnownTransactionHandlers).Count);

            var transaction = new FinishMasterJobTransaction(Guid.NewGuid(), XmlOperations.CreateDocument("<Tasks><Task id=\"1\"/></Tasks>"), false);
            Assert.Equal(".finishmj", transaction.FileExtension);

            // Activator with nonPublic true builds an empty instance through the parameterless
            // constructor, and FromXml then fills it in.
            var copy = (FinishMasterJobTransaction)Activator.CreateInstance(typeof(FinishMasterJobTransaction), true);
            Assert.True(copy.FromXml(transaction.ToXmlDocument().DocumentElement));
            Assert.Equal(transaction.TransactionId, copy.TransactionId);
            Assert.Equal(transaction.MasterJobId, copy.MasterJobId);
            Assert.False(copy.DoCheckCompleted);
            // OuterXml writes a space before "/>", so the expected text differs from the literal
            // passed in.
            Assert.Equal("<Tasks><Task id=\"1\" /></Tasks>", copy.LastExecutedTasks.DocumentElement.OuterXml);
        }
    }
}
