/*
 * Contract for a strategy that processes one transaction against a database client and reports a
 * Result.
 */
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public interface ITransactionProcessStrategy
    {
        Result TryProcessTransaction(IDbClient dbClient, BaseTransaction transaction);
    }
}
