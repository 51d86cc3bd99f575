/*
 * Defines the attribute that marks each transaction class with the file extension it is stored
 * under, plus a priority that starts at Normal.
 */
using System;

using GalvoMex.Reflection;

namespace ELROVAN.AutomationManager.Transactions.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class TransactionAttribute : ELROVANAttribute
    {
        public TransactionAttribute(string fileExtension)
        {
            // Priority can only be changed through the named property in the attribute usage, for
            // example Priority = ....
            Priority = TransactionPriority.Normal;
            FileExtension = fileExtension;
        }

        public string FileExtension { get; private set; }
        public TransactionPriority Priority { get; set; }
    }
}
