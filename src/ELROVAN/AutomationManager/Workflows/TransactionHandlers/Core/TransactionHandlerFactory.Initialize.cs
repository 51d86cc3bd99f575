/*
 * Builds the factory's map from transaction type to handler attribute, using TransactionHandler
 * attributes found by reflection from BaseTransactionHandler.
 */
using GalvoMex.Reflection;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    public static partial class TransactionHandlerFactory
    {
        /// <summary>
        /// Maps each transaction type to the handler marked with [TransactionHandler] for it.
        /// </summary>
        private static void Initialize()
        {
            foreach (var item in ReflectionHelper.GetELROVANAttributes<TransactionHandlerAttribute>(typeof(BaseTransactionHandler)))
            {
                // Two handlers for the same transaction type throw, naming that type; entries
                // added before the duplicate remain in the map.
                if (_transactionMappings.ContainsKey(item.TransactionClassType))
                    throw new System.Exception("duplicated transaction handler for " + item.TransactionClassType.FullName);

                _transactionMappings.Add(item.TransactionClassType, item);
            }
        }
    }
}
