using System;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Represents the arguments that are passed to a callback by the <see cref="BaseDbClient.TransactionStateChanged"/> 
    /// </summary>
    public class TransactionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="TransactionStateChangedEventArgs"/>
        /// </summary>
        public TransactionStateChangedEventArgs(DbTransactionState state)
        {
            State = state;
        }

        /// <summary>
        /// The new <see cref="DbTransactionState"/>
        /// </summary>
        public DbTransactionState State { get; private set; }
    }
}
