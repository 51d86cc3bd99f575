/*
 * Bridges the untyped handler contract to a typed one: the sealed override casts the incoming
 * transaction to T and forwards it to the protected typed overload, which subclasses implement.
 */
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public abstract class BaseTypedTransactionHandler<T> : BaseTransactionHandler where T : BaseTransaction
    {
        #region Overrides of BaseTransactionHandler

        public sealed override Result TryProcess(IDbClient dbClient, BaseTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            // The as cast gives null both for a null transaction and for one of another type, and
            // either case becomes a FailedResult without calling the typed overload.
            var typedTransaction = transaction as T;

            if (typedTransaction != null)
                result = TryProcess(dbClient, typedTransaction, strategy);
            else
                result = new FailedResult(string.Format("Invalid transaction {0}.", transaction));

            return result;
        }

        #endregion

        protected abstract Result TryProcess(IDbClient dbClient, T transaction,
                                             ITransactionProcessStrategy strategy);
    }
}
