/*
 * Processes a transaction through a handler chosen by TransactionHandlerFactory, under one of four
 * shared strategies that decide whether to process it now, add it to a transaction queue, or do
 * both. Callers pick a strategy property and pass it to TryProcessTransaction. The strategy then
 * hands itself, or another strategy, to the handler to use for any new transactions the handler
 * creates. One static queue reference, set through SetTransactionQueue, is read by every strategy.
 * Exceptions inside a strategy are reported and returned as a FailedResult rather than thrown.
 */
using System;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public static class TransactionProcessor
    {
        /// <summary>
        /// Each strategy instance holds no state of its own; all four share the static
        /// TransactionQueue, so one instance of each serves every caller.
        /// </summary>
        static TransactionProcessor()
        {
            ProcessOrQueueStrategy = new ProcessOrQueueTransactionStrategy();
            ProcessOnlyStrategy = new ProcessOnlyTransactionStrategy();
            QueueOnlyStrategy = new QueueOnlyTransactionStrategy();
            ProcessTransactionQueueStrategy = new ProcessTransactionQueueTransactionStrategy();
        }

        /// <summary>
        /// The queue lives on the shared base class, so this call changes queueing for all four
        /// strategies at once; passing null makes them fall back to processing only.
        /// </summary>
        public static void SetTransactionQueue(ITransactionQueue transactionQueue)
        {
            TransactionProcessStrategy.TransactionQueue = transactionQueue;
        }

        public static Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction, ITransactionProcessStrategy strategy)
        {
            return strategy.TryProcessTransaction(dbClient, transaction);
        }

        public static ITransactionProcessStrategy ProcessOrQueueStrategy { get; private set; }

        public static ITransactionProcessStrategy ProcessOnlyStrategy { get; private set; }

        public static ITransactionProcessStrategy QueueOnlyStrategy { get; private set; }

        public static ITransactionProcessStrategy ProcessTransactionQueueStrategy { get; private set; }

        private abstract class TransactionProcessStrategy : ITransactionProcessStrategy
        {
            public abstract Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction);

            internal static ITransactionQueue TransactionQueue { get; set; }

            protected static Result TryProcessTransactionInternal(IDbClient dbClient, BaseTransaction transaction, ITransactionProcessStrategy strategyForNewTransactions)
            {
                // The Result converts to bool. If no handler can be created, the factory's failure
                // Result is returned unchanged and no handler runs. Otherwise the handler receives
                // strategyForNewTransactions for the transactions it spawns.
                Result result = TransactionHandlerFactory.TryCreate(transaction, out var handler);
                return result ? handler.TryProcess(dbClient, transaction, strategyForNewTransactions) : result;
            }
        }

        private class ProcessOnlyTransactionStrategy : TransactionProcessStrategy
        {
            public override Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction)
            {
                try
                {
                    return TryProcessTransactionInternal(dbClient, transaction, this);
                }
                catch (Exception exception)
                {
                    // Reports the exception, then wraps it in a FailedResult so the caller always
                    // gets a Result; the other strategies catch the same way.
                    ExceptionHandler.HandleException(exception);
                    return new FailedResult(exception);
                }
            }
        }

        private class ProcessOrQueueTransactionStrategy : TransactionProcessStrategy
        {
            public override Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction)
            {
                try
                {
                    var result = TryProcessTransactionInternal(dbClient, transaction, this);

                    // A successful processing Result is returned as is, and nothing is queued.
                    if (result)
                    {
                        return result;
                    }

                    // Processing failed, queue the transaction when a transaction queue is available
                    if (TransactionQueue != null)
                    {
                        // After a processing failure with a queue present, the caller gets the
                        // queue's result instead of the failure. For example, a failed handler
                        // followed by a successful TryAddTransaction reports success.
                        return TransactionQueue.TryAddTransaction(transaction);
                    }

                    // With no queue set, the original processing failure is returned.
                    return result;
                }
                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                    return new FailedResult(exception);
                }
            }
        }

        private class ProcessTransactionQueueTransactionStrategy : TransactionProcessStrategy
        {
            /// <summary>
            /// The given transaction is processed directly, and a failure is returned without
            /// queueing it. Only new transactions created by the handler go through
            /// ProcessOrQueueStrategy.
            /// </summary>
            public override Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction)
            {
                try
                {
                    // Add new transactions via the ProcessOrQueueTransactionStrategy so they are queued up until they are completed.
                    var result = TryProcessTransactionInternal(dbClient, transaction, ProcessOrQueueStrategy);

                    return result;
                }
                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                    return new FailedResult(exception);
                }
            }
        }

        private class QueueOnlyTransactionStrategy : TransactionProcessStrategy
        {
            public override Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction)
            {
                try
                {
                    // When a queue is set, the transaction is only added to it and the handler
                    // never runs here. Without a queue, the transaction is processed immediately,
                    // with this strategy passed on for new transactions.
                    if (TransactionQueue != null)
                    {
                        return TransactionQueue.TryAddTransaction(transaction);
                    }

                    // Return the Processing Result
                    return TryProcessTransactionInternal(dbClient, transaction, this);
                }
                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                    return new FailedResult(exception);
                }
            }
        }
    }
}
