using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions.Core
{
    /// <summary>
    /// A queue that keeps transactions until they can be processed.
    /// </summary>
    public interface ITransactionQueue
    {
        Result TryAddTransaction(BaseTransaction transaction);
    }
}
