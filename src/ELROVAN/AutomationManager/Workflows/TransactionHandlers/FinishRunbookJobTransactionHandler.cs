using System;

using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using GalvoMex.Scheduling;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="FinishRunbookJobTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (FinishRunbookJobTransaction))]
    internal class FinishRunbookJobTransactionHandler : BaseTypedTransactionHandler<FinishRunbookJobTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.FinishRunbookJobTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, FinishRunbookJobTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                RunbookJobScheduler runbookJobScheduler;
                if ((result = RunbookJobScheduler.TryLoad(dbClient, transaction.RunbookMasterJobId, out runbookJobScheduler)).HasRecordsAffected)
                {
                    if ((result = runbookJobScheduler.TryActivateJob(dbClient, transaction.RunbookJobId)).IsOk)
                    {
                        if ((result = runbookJobScheduler.TryFinishJob(dbClient, transaction.RunbookJobId, transaction.FinishStatus, transaction.LastExecutedTasks)).IsOk)
                        {
                            Guid nextScheduledJobMasterTaskGuid;

                            result = runbookJobScheduler.TryScheduleOrQueueNextJob(dbClient, out nextScheduledJobMasterTaskGuid, strategy);
                        }
                    }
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
