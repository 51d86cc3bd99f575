/*
 * Agent automation settings: dispatcher discovery, location and recovery, throttling, encryption,
 * resource folder, task-result timing, launch window, snapshot behaviour, auto-update, variables
 * and clock sync. FromXml loads them from an XML node and reports success as a bool;
 * GetAgentPropertiesForInstaller takes a root XmlNode and returns nothing.
 */
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Variables;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public interface IAutomationProperties
    {
        DispatcherDiscovery DispatcherDiscovery { get; set; }
        DispatcherLocationType DispatcherLocations { get; set; }
        DispatcherRecoveryType DispatcherRecovery { get; set; }
        int BandwidthThrottling { get; set; }
        ProtocolEncryption ProtocolEncryption { get; set; }
        string AgentResourceFolder { get; set; }
        UpdateOfDetailedTaskResult UpdateOfDetailedTaskResult { get; set; }
        LaunchWindow LaunchWindow { get; set; }
        SnapshotUsedAction SnapshotUsedAction { get; set; }
        SnapshotSkip SnapshotSkipShutdownAndReboot { get; set; }
        AutoUpdateAgent AutoUpdateAgent { get; set; }
        ELROVAN.AutomationManager.ObjectModel.Variables.VariablesContainer Variables { get; set; }
        bool ClockSync { get; set; }

        bool FromXml(XmlNode node);
        void GetAgentPropertiesForInstaller(XmlNode rootNode);
    }
}
