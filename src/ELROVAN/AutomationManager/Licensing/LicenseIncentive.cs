/*
 * License weights as float constants: per agent by system type, per agent for MSP setups, per
 * connector type, and per person.
 */
namespace ELROVAN.AutomationManager.Licensing
{
    internal static class LicenseIncentive
    {
        /// <summary>
        /// Halves like 0.5 are exact in float, so 3 workstations weigh exactly 1.5.
        /// </summary>
        public const float AGENTLICS_WORKSTATION = 0.5f;
        public const float AGENTLICS_SERVER = 4.0f;
        public const float AGENTLICS_TERMINALSERVER = 8.0f;
        public const float AGENTLICS_LINUX = 4.0f;
        /// <summary>
        /// HyperDrive agents weigh nothing.
        /// </summary>
        public const float AGENTLICS_HYPERDRIVE = 0.0f;
        public const float AGENTLICS_OSX_CLIENT = 0.5f;
        public const float AGENTLICS_OSX_SERVER = 4.0f;

        /// <summary>
        /// MSP weights cover only workstation and server; the server costs 6 rather than 4.
        /// </summary>
        public const float MSP_AGENTLICS_WORKSTATION = 0.5f;
        public const float MSP_AGENTLICS_SERVER = 6.0f;

        public const float CONNECTORLICS_DATABASESERVER = 1.0f;
        public const float CONNECTORLICS_VIRTUALIZATIONHOST = 4.0f;
        public const float CONNECTORLICS_MAILSERVER = 16.0f;
        public const float CONNECTORLICS_DIRECTORYSERVER = 32.0f;
        public const float CONNECTORLICS_REMOTEHOST = 1.0f;
        public const float CONNECTORLICS_SMALLANDMEDIUMBUSINESS = 33.0f;
        public const float CONNECTORLICS_WEBSERVICEHOSTS = 1.0f;

        public const float PERSONLICS = 0.5f;
    }
}
