/*
 * Pairs a Guid with a connection id string as two plain settable properties.
 */
using System;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public class LoggedOnAgent
    {
        public Guid Id { get; set; }
        public string ConnectionId { get; set; }
    }
}
