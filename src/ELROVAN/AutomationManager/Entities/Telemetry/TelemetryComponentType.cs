/*
 * Component kinds sending telemetry, numbered from one, so zero names no member.
 */
namespace ELROVAN.AutomationManager.Entities.Telemetry
{
    public enum TelemetryComponentType
    {
        CSharpAgent = 1,
        VBAgent = 2,
        LinuxAgent = 3,
        MacAgent = 4,
        Dispatcher = 5,
        VBConsole = 6,
        WebConsole = 7
    }
}
