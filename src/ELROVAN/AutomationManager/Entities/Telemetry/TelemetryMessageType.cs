/*
 * Categories telemetry messages are grouped under, Agents being zero.
 */
namespace ELROVAN.AutomationManager.Entities.Telemetry
{
    public enum TelemetryTypes
    {
        Agents = 0,
        Dispatchers = 1,
        Tasks = 2,
        General = 3
    }
}
