using System;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Represents the arguments that are passed to a <see cref="BaseDbClient.BeforeTransactionCompletion"/> event callback
    /// </summary>
    public class BeforeTransactionCompletionEventArgs : EventArgs
    {
        /// <summary>
        /// The database client that raises the <see cref="BaseDbClient.BeforeTransactionCompletion"/> event
        /// </summary>
        public IDbClient DbClient { get; private set; }

        /// <summary>
        /// The proposed to commit or rollback the transaction
        /// </summary>
        public TransactionOutcome ProposedOutcome { get; set; }

        /// <summary>
        /// When a <see cref="BaseDbClient.BeforeTransactionCompletion"/> callback overrides the <see cref="ProposedOutcome"/> this is set to the provided outcome by the callback
        /// </summary>
        public TransactionOutcome VotedOutcome { get; set; }

        internal BeforeTransactionCompletionEventArgs(BaseDbClient dbClient, TransactionOutcome proposedOutcome)
        {
            ProposedOutcome = proposedOutcome;
            DbClient = dbClient;
        }
    }
}
