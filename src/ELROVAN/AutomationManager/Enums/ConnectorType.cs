/*
 * Connector categories, numbered from one; each name has a matching connector weight in
 * LicenseIncentive.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ConnectorType
    {
        DatabaseServers = 1,
        VirtualizationHosts = 2,
        MailServers = 3,
        DirectoryServers = 4,
        RemoteHosts = 5,
        SmallBusinessServers = 6,
        WebServiceHosts = 7
    }
}
