/*
 * Handles an UpdateTriggerTransaction by passing its trigger to SettingDataAccess.TryUpdateTrigger
 * and returning that result; the strategy argument is not used. Exceptions are caught, reported
 * through HandleException and turned into a FailedResult.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    [TransactionHandler(typeof (UpdateTriggerTransaction))]
    internal class UpdateTriggerTransactionHandler : BaseTypedTransactionHandler<UpdateTriggerTransaction>
    {
        #region Overrides of TransactionHandler<UpdateTriggerTransaction>

        protected override Result TryProcess(IDbClient dbClient, UpdateTriggerTransaction transaction,
                                             ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                // The trigger is not checked here, and whatever the data access call returns, a
                // failed result included, is passed back unchanged.
                result = SettingDataAccess.TryUpdateTrigger(dbClient, transaction.Trigger);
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
