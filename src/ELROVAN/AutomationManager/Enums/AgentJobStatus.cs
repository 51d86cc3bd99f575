/*
 * Job outcomes an agent reports, with Failed as the zero default.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum AgentJobStatusResult
    {
        Failed          = 0,
        NotActive       = 1,
        Abort           = 2,    
        OK              = 3,
        Active          = 4,
        Finished        = 5,
    }
}
