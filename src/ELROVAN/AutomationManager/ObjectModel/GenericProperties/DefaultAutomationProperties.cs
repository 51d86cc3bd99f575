using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public class DefaultAutomationProperties : IAutomationProperties
    {
        // Attention! Wisdom asks for 
        //  1. this exact text
        //  2. the 2nd item in Wisdom's REMS Agent Resource Folder Definition table
        //  3. this text to start with the above and inherit non-path things from the Publishing Group Definition
        //  4. for the path to begin with that, or if not that, to follow the instructions in the row as near to that specified 
        public const string ELROVAN_FOL_DEF_MARKER = "<Installation Path>";
        public const string ELROVAN_FOL_DEF_NAME = "Workspace";

        public const int DEFAULT_BANDWIDTH_THROTTLE_SPEED = -1;

        public DefaultAutomationProperties()
        {
            DispatcherDiscovery = new DispatcherDiscovery();
            LaunchWindow = new DefaultLaunchWindow();
            BandwidthThrottling = DEFAULT_BANDWIDTH_THROTTLE_SPEED;
        }

        #region Autodiscovery properties

        public DispatcherDiscovery DispatcherDiscovery { get; set; }

        #endregion

        #region Network service

        public DispatcherLocationType DispatcherLocations { get; set; }

        public DispatcherRecoveryType DispatcherRecovery { get; set; }

        public int BandwidthThrottling { get; set; }

        public ProtocolEncryption ProtocolEncryption { get; set; }

        #endregion

        #region Startup

        public string AgentResourceFolder { get; set; }

        public UpdateOfDetailedTaskResult UpdateOfDetailedTaskResult { get; set; }

        public LaunchWindow LaunchWindow { get; set; }

        public bool SnapshotProcessingEnabled { get; set; } 
        /// <summary>
        /// e.g whether to fallback to the base OS after something has been used
        /// </summary>
        public SnapshotUsedAction SnapshotUsedAction { get; set; }
        /// <summary>
        /// e.g whether to reset snapshots before/after shutdown/restart
        /// </summary>
        public SnapshotSkip SnapshotSkipShutdownAndReboot { get; set; }
        /// <summary>
        /// Whether to automatically update and when to automatically update
        /// </summary>
        public AutoUpdateAgent AutoUpdateAgent { get; set; }

        /// <summary>
        /// Global variables that have been set on the user (typically via the Administrator).
        /// </summary>
        public VariablesContainer Variables { get; set; }

        #endregion

        #region Synchronization

        public bool ClockSync { get; set; }

        #endregion

        public bool FromXml(XmlNode node)
        {
            return true;
        }

        public void GetAgentPropertiesForInstaller(XmlNode rootNode)
        {
        }
    }
}
