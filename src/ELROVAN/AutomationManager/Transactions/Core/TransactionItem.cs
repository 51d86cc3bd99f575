/*
 * Wraps a queued transaction with the priority and the UTC time it was enqueued. Both are fixed at
 * construction and are read-only afterwards.
 */
using System;
using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions.Core
{
    /// <summary>
    /// A transaction waiting in a transaction queue.
    /// </summary>
    [Serializable]
    public class TransactionItem
    {
        public TransactionItem(BaseTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            Transaction = transaction;
            // The priority comes from the TransactionAttribute declared on the concrete
            // transaction type; types without one get Normal.
            var attribute = transaction.GetType().GetFirstCustomAttribute<TransactionAttribute>(false);
            Priority = attribute != null ? attribute.Priority : TransactionPriority.Normal;
            QueuedUTC = DateTime.UtcNow;
        }

        public BaseTransaction Transaction { get; private set; }
        public TransactionPriority Priority { get; private set; }
        public DateTime QueuedUTC { get; private set; }
    }
}
