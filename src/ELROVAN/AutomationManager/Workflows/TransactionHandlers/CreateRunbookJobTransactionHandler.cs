using System;

using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using GalvoMex.Scheduling;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="CreateRunbookJobTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (CreateRunbookJobTransaction))]
    internal class CreateRunbookJobTransactionHandler : BaseTypedTransactionHandler<CreateRunbookJobTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.CreateRunbookJobTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, CreateRunbookJobTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                Guid runbookMasterJobId = (transaction.Template != null ? transaction.Template.RunbookMasterJobId : null) ?? Guid.Empty;
                IJobTemplate masterJobTemplate = transaction.Template;

                if (masterJobTemplate != null && runbookMasterJobId.IsValid())
                {
                    bool moveTaskToHistory = false;

                    JobStatusType jobStatus;
                    DateTime? scheduleDateTime;
                    if ((result = MasterJobDataAccess.TryGetJobStatus(dbClient, runbookMasterJobId, out jobStatus, out scheduleDateTime)).HasRecordsAffected)
                    {
                        if (jobStatus.InActiveState())
                        {
                            moveTaskToHistory = !scheduleDateTime.HasValue;
                        }
                    }

                    if (result.HasRecordsAffected && (result = ELROVAN.AutomationManager.DataAccess.Jobs.MasterJobSchemaDataAccess.TryUpdateJobSchema(dbClient, runbookMasterJobId, transaction.Tasks, moveTaskToHistory)).HasRecordsAffected)
                    {
                        CreateMasterJobTransaction createMasterJobTransaction = new CreateMasterJobTransaction(transaction.Template);

                        result = TransactionProcessor.TryProcessTransaction(dbClient, createMasterJobTransaction, strategy);
                    }
                }
                else
                {
                    // Nothing to be created
                    result = new DataOKResult(0);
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
