/*
 * Carries the previous and new product mode for an edition-change event, both settable by whoever
 * raises it.
 */
using System;

using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common
{
    public class ProductEditionChangedEventArgs : EventArgs
    {
        public ProductMode OldEdition { get; set; }

        public ProductMode NewEdition { get; set; }
    }
}
