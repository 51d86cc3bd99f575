/*
 * Defines event argument types: one carries a single TransactionItem, and the other carries an
 * integer count for the transaction queue.
 */
using System;

namespace ELROVAN.AutomationManager.Transactions.Core
{
    [Serializable]
    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(TransactionItem item)
        {
            Item = item;
        }

        public TransactionItem Item { get; private set; }
    }

    [Serializable]
    public class TransactionQueueCountArgs : EventArgs
    {
        public TransactionQueueCountArgs(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
