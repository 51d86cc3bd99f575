namespace ELROVAN.AutomationManager.Common.TimedExecution
{
    public partial class Timer
    {
        // Makes a task due now, keeping its interval; unknown tasks (null) are ignored.
        private void SetNextExecutionTimeAsap(TimedTask timedTask)
        {
            if (timedTask != null)
            {
                timedTask.SetNextExecutionTime(timedTask.Interval, CurrentUtcDateTime.Subtract(timedTask.Interval));
            }
        }
    }
}
