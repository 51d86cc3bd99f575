using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Holds information about last console user information
    /// </summary>
    public class LastConsoleUserInfo
    {  
        /// <summary>
        /// Gets or sets the agent name.
        /// </summary>
        /// <value>
        /// The agent name.
        /// </value>
        public string AgentName { get; set; }

        /// <summary>
        /// Gets or sets the agent id.
        /// </summary>
        /// <value>
        /// The agent id.
        /// </value>
        public Guid AgentId { get; set; }

        /// <summary>
        /// Gets or sets the agent status.
        /// </summary>
        /// <value>
        /// The agent status.
        /// </value>
        public int AgentStatus { get; set; }

        /// <summary>
        /// Gets or sets the user info.
        /// </summary>
        /// <value>
        /// The user info.
        /// </value>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the last updated.
        /// </summary>
        /// <value>
        /// The last updated.
        /// </value>
        public DateTime? LastUpdatedUtc { get; set; }
    }
}
