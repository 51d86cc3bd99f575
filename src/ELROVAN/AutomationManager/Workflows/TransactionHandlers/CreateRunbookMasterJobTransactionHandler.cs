/*
 * Handles a request to create a runbook master job. It builds a runbook scheduler from the
 * transaction's template and, when that creation affected records, asks the scheduler to schedule
 * or queue the next job with the given strategy. A missing template is not an error and returns an
 * OK result with zero records; exceptions become a FailedResult.
 */
using System;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    [TransactionHandler(typeof (CreateRunbookMasterJobTransaction))]
    internal class CreateRunbookMasterJobTransactionHandler :
        BaseTypedTransactionHandler<CreateRunbookMasterJobTransaction>
    {
        #region Overrides of TransactionHandler<CreateRunbookMasterJobTransaction>

        protected override Result TryProcess(IDbClient dbClient, CreateRunbookMasterJobTransaction transaction,
                                             ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                var masterJobTemplate = transaction.Template;

                if (masterJobTemplate != null)
                {
                    RunbookJobScheduler scheduler;
                    result = RunbookJobScheduler.TryCreate(dbClient, transaction.Template, out scheduler);

                    // When creation affected no records, the scheduler is not used and the
                    // creation result is returned as it is, success or not.
                    if (result.HasRecordsAffected)
                    {
                        // The id of the scheduled job is not needed here and is discarded.
                        Guid _;
                        result = scheduler.TryScheduleOrQueueNextJob(dbClient, out _, strategy);
                    }
                }
                else
                    result = new DataOKResult(0);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);

                ex.HandleException();
            }

            return result;
        }

        #endregion
    }
}
