/*
 * Carries one scheduled run's reason, due time and interval to the task's handler, which may
 * change the interval or zero it. After the run, a positive interval reschedules the task from its
 * due time, and zero unregisters it.
 */
using System;

namespace ELROVAN.AutomationManager.Common.TimedExecution
{
  public class TimedExecutionArgs
  {
    public TimedExecutionReasonType Reason { get; private set; }
    public DateTime ExecutionTime { get; private set; }
    public TimeSpan ExecutionInterval { get; private set; }

    public TimedExecutionArgs(TimedExecutionReasonType reason, DateTime executionTime, TimeSpan executionInterval)
    {
      Reason = reason;
      ExecutionTime = executionTime;
      ExecutionInterval = executionInterval;
    }

    public void DisableTask()
    {
      ExecutionInterval = new TimeSpan(0);
    }

    public void ChangeInterval(TimeSpan newInterval)
    {
      ExecutionInterval = newInterval;
    }
  }
}
