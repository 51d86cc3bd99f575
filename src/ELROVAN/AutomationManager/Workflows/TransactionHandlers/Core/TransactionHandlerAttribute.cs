/*
 * Marks a handler class with a transaction type it handles; AllowMultiple lets one class carry
 * several, so one handler can serve many transaction types.
 */
using System;
using GalvoMex.Reflection;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class TransactionHandlerAttribute : ELROVANAttribute
    {
        public TransactionHandlerAttribute(Type transactionClassType)
        {
            TransactionClassType = transactionClassType;
        }

        public Type TransactionClassType { get; private set; }
    }
}
