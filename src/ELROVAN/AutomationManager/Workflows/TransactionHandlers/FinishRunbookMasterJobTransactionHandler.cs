using System;
using System.Xml;

using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using GalvoMex.DataAccess.Database;
using GalvoMex.Scheduling;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.AutomationManager.Enums;
using GalvoMex.DataAccess;
using System.Data.SqlClient;
using GalvoMex.Security;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="FinishRunbookMasterJobTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (FinishRunbookMasterJobTransaction))]
    internal class FinishRunbookMasterJobTransactionHandler : BaseTypedTransactionHandler<FinishRunbookMasterJobTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.FinishRunbookMasterJobTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, FinishRunbookMasterJobTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                JobStatusType jobStatus;
                DateTime? scheduleDateTime;
                if ((result = MasterJobDataAccess.TryGetJobStatus(dbClient, transaction.RunbookMasterJobId, out jobStatus, out scheduleDateTime)).HasRecordsAffected)
                {
                    if (!jobStatus.InFinishedState())
                    {
                        JobStatusType finalStatus = transaction.FinishStatus;
                        switch (jobStatus)
                        {
                            case JobStatusType.OnHold:
                                finalStatus = JobStatusType.Aborted;
                                break;
                        }

                        if (finalStatus.InFinishedState())
                        {
                            bool setStartDateTime = !scheduleDateTime.HasValue;
                            ELROVANDiagnostics.Trace("Master Job {0} is a master job that was put on hold by an on hold template (caused by incomplete subjobs just started), change it from On Hold to Aborted", transaction.RunbookMasterJobId, finalStatus.ToString());
                            result = TryFinish(dbClient, transaction.RunbookMasterJobId, transaction.RunbookTasks, finalStatus, setStartDateTime, strategy, transaction.ScheduledOk);
                        }
                        else
                        {
                            result = new FailedResult(string.Format("Finishing job {0} with final status {1} is not allowed", transaction.RunbookMasterJobId.ToELROVANString(), transaction.FinishStatus));
                        }
                    }    
                    else
                    {
                        result = Result.OKResult;
                    }
                }

                if (result.IsOk)
                {
                    ELROVANDiagnostics.Trace("Successfully finished job {0}", transaction.RunbookMasterJobId);
                }
                else
                {
                    ELROVANDiagnostics.TraceWarning("Could not finish job {0}: {1}", transaction.RunbookMasterJobId, result.Error);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Tries moving one master job to history and finishing it 
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="runbookMasterJobId">Guid of the master job</param>
        /// <param name="tasks">job tasks</param>
        /// <param name="finalStatus">New status of the job</param>
        /// <param name="setStartDateTime">Sets StartDateTime to Now</param>
        /// <param name="strategy">The transaction process strategy</param>
        /// <param name="scheduledOk">Indicates if there are more jobs yet to go before reaching the ending time of the recurrence</param>
        /// <returns>The result</returns>
        private static Result TryFinish(IDbClient dbClient, Guid runbookMasterJobId, XmlDocument tasks, JobStatusType finalStatus, bool setStartDateTime, ITransactionProcessStrategy strategy, bool scheduledOk)
        {
            Result result;
            MasterJobSchedulerEntity masterJobSchedulerEntity;
            if ((result = MasterJobDataAccess.TryGetSchedulerData(dbClient, runbookMasterJobId, out masterJobSchedulerEntity)).HasRecordsAffected)
            {
                Guid recurringMasterJobId = masterJobSchedulerEntity.RecurringJobGuid ?? Guid.Empty;
                if (recurringMasterJobId.IsValid() && !scheduledOk)
                {
                    result = RecurringMasterJobWorkflows.TryPutOnHold(dbClient, recurringMasterJobId, runbookMasterJobId);
                }
                else if ((result = result = ELROVAN.AutomationManager.DataAccess.Tables.DbTableManager.TryMoveRunBookMasterJobToHistory(dbClient, runbookMasterJobId)).IsOk)
                {
                    if ((result = MasterJobSchemaDataAccess.TryFinish(dbClient, runbookMasterJobId, finalStatus, tasks, setStartDateTime)).HasRecordsAffected)
                    {
                        if (recurringMasterJobId.IsValid() && !masterJobSchedulerEntity.ScheduleDateTime.Equals(RecurringMasterJobWorkflows.NextScheduleTimeNone) && !masterJobSchedulerEntity.ScheduleDateTime.Equals(RecurringMasterJobWorkflows.NextScheduleTimeTimedRecurring) && scheduledOk)
                        {
                            FinishRecurringMasterJobTransaction finishRecurringMasterJobTransaction = new FinishRecurringMasterJobTransaction(recurringMasterJobId, masterJobSchedulerEntity.ScheduleDateTime.ToDate(DateTime.Now));
                            result = TransactionProcessor.TryProcessTransaction(dbClient, finishRecurringMasterJobTransaction, strategy);
                        }
                    }
                }
            }

            return result;
        }
    }
}
