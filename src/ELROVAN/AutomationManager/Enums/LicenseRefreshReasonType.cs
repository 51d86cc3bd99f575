/*
 * Triggers for refreshing the license, Start being zero.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum LicenseRefreshReasonType
    {
        Start = 0,
        AgentChanged,
        ConnectorChanged,
        LicenseChanged,
        Timer
    }
}
