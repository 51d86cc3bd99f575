/*
 * Defines the untyped handler contract: a transaction is processed against a database client under
 * a strategy and yields a Result.
 */
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public abstract class BaseTransactionHandler
    {
        public abstract Result TryProcess(IDbClient dbClient, BaseTransaction transaction, ITransactionProcessStrategy strategy);
    }
}
