using System;

using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="CreateMasterJobTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (CreateMasterJobTransaction))]
    internal class CreateMasterJobTransactionHandler : BaseTypedTransactionHandler<CreateMasterJobTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.CreateMasterJobTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, CreateMasterJobTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                if (transaction.Template != null)
                {
                    result = JobProducer.TryCreateMasterJob(dbClient, transaction.Template);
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
