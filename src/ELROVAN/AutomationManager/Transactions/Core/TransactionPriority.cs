/*
 * Ranks queued transactions; items whose type declares no priority get Normal.
 */
namespace ELROVAN.AutomationManager.Transactions.Core
{
    public enum TransactionPriority
    {
        Low,
        Normal,
        High
    }
}
