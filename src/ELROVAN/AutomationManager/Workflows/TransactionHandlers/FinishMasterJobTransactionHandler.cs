/*
 * Finishes a master job once it is complete. It computes the final job status, and only when that
 * differs from the persisted status does it move the job to history, queue finished notifications
 * and then pass on a follow-up transaction. A runbook job leads to a FinishRunbookJobTransaction;
 * otherwise a recurring job with a concrete schedule time leads to a
 * FinishRecurringMasterJobTransaction. Both are processed through TransactionProcessor with the
 * same client and strategy. Each step runs only if the previous one succeeded, and the method
 * returns the last result obtained.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using GalvoMex;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    [TransactionHandler(typeof(FinishMasterJobTransaction))]
    internal class FinishMasterJobTransactionHandler :
        BaseTypedTransactionHandler<FinishMasterJobTransaction>
    {
        #region Overrides of TransactionHandler<FinishMasterJobTransaction>

        protected override Result TryProcess(IDbClient dbClient, FinishMasterJobTransaction transaction,
            ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                bool isCompleted;

                // Without the check, the job is taken to be complete.
                if (transaction.DoCheckCompleted)
                {
                    result = MasterJobDataAccess.TryCheckCompleted(dbClient, transaction.MasterJobId, out isCompleted);
                }
                else
                {
                    result = Result.OKResult;
                    isCompleted = true;
                }

                if (result)
                {
                    // A job that is not yet complete is left untouched, and the successful check
                    // result is returned.
                    if (isCompleted)
                    {
                        JobStatusType jobStatus;

                        result = MasterJobDataAccess.TryCalculateJobFinishStatus(dbClient, transaction.MasterJobId,
                            out jobStatus);

                        if (result)
                        {
                            JobStatusType persistedJobStatus;
                            DateTime? nullableEndDateTime;

                            result = MasterJobDataAccess.TryGetJobStatus(dbClient, transaction.MasterJobId,
                                out persistedJobStatus, out nullableEndDateTime);

                            if (result)
                            {
                                // When the statuses match, no further step runs and the OK result
                                // of the status read is returned.
                                if (persistedJobStatus != jobStatus)
                                {
                                    Entities.Jobs.MasterJobSchedulerEntity masterJobSchedulerEntity;
                                    result = MasterJobDataAccess.TryGetSchedulerData(dbClient, transaction.MasterJobId, out masterJobSchedulerEntity);

                                    // Scheduler data is read before the move and supplies the
                                    // runbook and recurring ids used afterwards; without an
                                    // affected record the method stops with that result.
                                    if (result.HasRecordsAffected)
                                    {
                                        // The last argument is true when no end time was persisted
                                        // for the job.
                                        result = DbTableManager.TryMoveMasterJobToHistory(dbClient,
                                            transaction.MasterJobId, jobStatus, !nullableEndDateTime.HasValue);
                                        if (result.HasRecordsAffected)
                                        {
                                            // Notifications related to the master job can be queued now after the master job is GUARANTEED to have been moved to history.
                                            MasterJobWorkflows.TryQueueMasterJobFinishedNotifications(
                                                dbClient,
                                                transaction.MasterJobId,
                                                jobStatus);

                                            // The notification call's result is not kept, so
                                            // result still holds the move result at this point; a
                                            // runbook follow-up needs both a valid id and the
                                            // IsRunBookJob flag.
                                            Guid runbookJobId = masterJobSchedulerEntity.RunBookJobGuid.GetValueOrDefault();
                                            if (runbookJobId.IsValid() && masterJobSchedulerEntity.IsRunBookJob)
                                            {
                                                var finishRunbookJobTransaction =
                                                    new FinishRunbookJobTransaction(transaction.MasterJobId,
                                                        runbookJobId, transaction.LastExecutedTasks, jobStatus);
                                                result =
                                                    TransactionProcessor.TryProcessTransaction(dbClient,
                                                        finishRunbookJobTransaction, strategy);
                                            }
                                            else
                                            {
                                                // A non-runbook job continues only when it belongs
                                                // to a recurring job and its schedule time is
                                                // neither NOW nor IMMEDIATELY; otherwise result
                                                // stays the move result.
                                                var recurringJobId = masterJobSchedulerEntity.RecurringJobGuid.GetValueOrDefault();
                                                if (recurringJobId.IsValid() &&
                                                    (masterJobSchedulerEntity.ScheduleDateTime !=
                                                     Scheduling.Constants.NOW) &&
                                                    (masterJobSchedulerEntity.ScheduleDateTime !=
                                                     Scheduling.Constants.IMMEDIATELY))
                                                {
                                                    // The schedule time is turned into a date against
                                                    // the current local time before it is handed to the
                                                    // recurring transaction.
                                                    var finishRecurringMasterJobTransaction =
                                                        new FinishRecurringMasterJobTransaction(
                                                            recurringJobId,
                                                            masterJobSchedulerEntity.ScheduleDateTime.ToDate(DateTime.Now));
                                                    result = TransactionProcessor.TryProcessTransaction(dbClient,
                                                        finishRecurringMasterJobTransaction, strategy);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from a data access call or from a nested transaction becomes a
                // FailedResult and is also passed to HandleException.
                result = new FailedResult(ex);

                ex.HandleException();
            }

            return result;
        }

        #endregion
    }
}
