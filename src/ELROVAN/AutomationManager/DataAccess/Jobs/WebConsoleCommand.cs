/*
 * Commands a web console can issue against a job.
 */
namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public enum WebConsoleCommand
    {
        // Console command
        Abort = 0,
        Schedule = 1,
        Delete = 2
    }
}
