using System;

using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="FinishRecurringMasterJobTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (FinishRecurringMasterJobTransaction))]
    internal class FinishRecurringMasterJobTransactionHandler : BaseTypedTransactionHandler<FinishRecurringMasterJobTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.FinishRecurringMasterJobTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, FinishRecurringMasterJobTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                RecurringJobScheduler recurringJobScheduler;
                if ((result = RecurringJobScheduler.TryCreate(dbClient, transaction.RecurringMasterJobId, transaction.PreviousScheduleDateTime, out recurringJobScheduler)).HasRecordsAffected)
                {
                    Guid scheduledRunbookMasterJobId;

                    result = recurringJobScheduler.TryScheduleOrQueueNextJob(dbClient, out scheduledRunbookMasterJobId, strategy);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
    }
}
