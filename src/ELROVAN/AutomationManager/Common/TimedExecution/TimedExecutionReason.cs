/*
 * Why a timed execution ran: its timer fired, or unloading.
 */
namespace ELROVAN.AutomationManager.Common.TimedExecution
{
    public enum TimedExecutionReasonType
    {
        TIMER,
        UNLOADING
    }
}
