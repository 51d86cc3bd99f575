/*
 * Maps transaction types to handler attributes and creates handler instances from them. The static
 * constructor creates an empty dictionary, registers a diagnostics category and then calls
 * Initialize, and every lookup reads that dictionary. TryCreate resolves the handler type for a
 * transaction's exact runtime type and creates it by reflection. Failures come back through a
 * Result; only a null transaction throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public static partial class TransactionHandlerFactory
    {
        private static readonly Dictionary<Type, TransactionHandlerAttribute> _transactionMappings;

        #region Constructors

        static TransactionHandlerFactory()
        {
            _transactionMappings = new Dictionary<Type, TransactionHandlerAttribute>();

            ELROVANDiagnostics.AddCategoryAssociation(typeof (TransactionHandlerFactory), "CMD");

            Initialize();
        }

        #endregion

        public static IEnumerable<Type> KnownTransactions
        {
            get
            {
                foreach (var transactionType in _transactionMappings.Keys)
                    yield return transactionType;
            }
        }

        public static IEnumerable<Type> KnownTransactionHandlers
        {
            get
            {
                // Distinct is needed because several transaction types can map to the same handler
                // type, which would otherwise appear once per mapping.
                return _transactionMappings.Values.Select(
                    transactionHandlerAttribute => transactionHandlerAttribute.TechnicalClassType).Distinct();
            }
        }

        public static Result TryCreate(BaseTransaction transaction, out BaseTransactionHandler transactionHandler)
        {
            Result result;

            // A null transaction throws; every other failure returns a FailedResult.
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            transactionHandler = null;

            try
            {
                var classType = LookupClassType(transaction);
                if (classType != null)
                {
                    // The true argument lets a non-public parameterless constructor match, so
                    // internal handler classes can be created.
                    transactionHandler = (BaseTransactionHandler) Activator.CreateInstance(classType, true);
                    result = Result.OKResult;
                }
                else
                    result = new FailedResult(string.Format("TransactionHandlerType for transaction {0} not found!",
                                              transaction.GetType()));
            }
            catch (Exception ex)
            {
                // Creation failures, such as a missing parameterless constructor or a failed cast,
                // leave transactionHandler null and are reported both in the result and through
                // HandleException.
                result = new FailedResult(ex);

                ex.HandleException();
            }

            return result;
        }

        private static TransactionHandlerAttribute GetCommandAttribute(BaseTransaction transaction)
        {
            TransactionHandlerAttribute transactionHandlerAttribute;

            if (transaction != null)
            {
                // The key is the exact runtime type, so a subclass of a mapped transaction type
                // finds no entry and the method returns null.
                if (_transactionMappings.TryGetValue(transaction.GetType(), out transactionHandlerAttribute))
                    return transactionHandlerAttribute;
            }

            return null;
        }

        private static Type LookupClassType(BaseTransaction transaction)
        {
            var transactionHandlerAttribute = GetCommandAttribute(transaction);

            if (transactionHandlerAttribute != null)
                return transactionHandlerAttribute.TechnicalClassType;

            return null;
        }
    }
}
