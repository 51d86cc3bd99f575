/*
 * Wraps one scheduled execution delegate and runs it on a BackgroundWorker, at most one run at a
 * time. After each run, Completed reads the interval left in the run's arguments: a positive one
 * sets the next due time to the run's due time plus that interval, and anything else removes the
 * task from its Timer by ID. CompareTo orders tasks by next due time.
 */
using System;
using System.ComponentModel;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.TimedExecution
{
  internal class TimedTask : IComparable<TimedTask>
  {
    public Guid ID { get; private set; }
    public string Name { get; private set; }
    public DateTime NextUtcDateTime { get; private set; }
    public TimeSpan Interval { get; private set; }
    public bool IsBusy { get; private set; }
    private TimedExecution Execution { get; set; }
    private BackgroundWorker Worker { get; set; }
    private Timer Timer { get; set; }

    public TimedTask(Timer timer, string name, TimedExecution execution, DateTime utcStartDateTime, TimeSpan interval)
    {
       if (execution == null)
      {
        throw new ArgumentException(LanguageStrings.COMMON_INVALID_ARGUMENT);
      }

      ID = Guid.NewGuid();
      Name = name;
      IsBusy = false;
      Worker = null;
      this.Timer = timer;

      NextUtcDateTime = utcStartDateTime;
      Execution = execution;
      Interval = interval;
    }

    public override string ToString()
    {
      return Name;
    }

    private void CalculateNextTime(DateTime referenceTime)
    {
      NextUtcDateTime = referenceTime.Add(Interval);
    }

    /// <summary>
    /// Runs the execution on a background worker, unless the previous run is still busy.
    /// </summary>
    public void Execute(TimedExecutionArgs args)
    {
      // A call made while a run is in flight is dropped rather than queued; both flags are cleared
      // only in Completed.
      if (IsBusy || Worker != null)
      {
        return;
      }

      IsBusy = true;
      Worker = new BackgroundWorker();
      Worker.DoWork += DoWork;
      Worker.RunWorkerCompleted += Completed;
      Worker.RunWorkerAsync(args);
    }

    private void DoWork(object sender, DoWorkEventArgs e)
    {
      IsBusy = true;
      var args = (TimedExecutionArgs)e.Argument;
      Execution(args);

      // The arguments go back with the result so that Completed sees any interval the execution
      // changed or cleared.
      e.Result = new TimedExecutionResult { ExecutionArgs = args, ExecutionCanceled = e.Cancel};
    }

    private void Completed(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        // If the execution threw, reading Result throws a TargetInvocationException, and its inner
        // exception is what the catch below reports.
        var timedExecutionResult = e.Result as TimedExecutionResult;
        if (timedExecutionResult != null
            && timedExecutionResult.ExecutionArgs != null
            && timedExecutionResult.ExecutionArgs.ExecutionInterval.TotalMilliseconds > 0)
        {
          // The next time is measured from the scheduled time rather than from completion, so runs
          // do not drift by their own duration.
          SetNextExecutionTime(timedExecutionResult.ExecutionArgs.ExecutionInterval,
                               timedExecutionResult.ExecutionArgs.ExecutionTime);
        }
        else
        {
          this.Timer.Unregister(this.ID);
        }
      }
      catch (Exception ex)
      {
        if (ex.InnerException != null)
          ExceptionHandler.HandleException(ex.InnerException);
        else
          ExceptionHandler.HandleException(ex);
      }
      finally
      {
        // Clearing these in finally lets the next Execute start even when rescheduling failed.
        Worker = null;
        IsBusy = false;
      }
    }

    #region IComparable<TimedTask> Members

    public int CompareTo(TimedTask other)
    {
      return NextUtcDateTime.CompareTo(other.NextUtcDateTime);
    }

    #endregion

    public void SetNextExecutionTime(TimeSpan newInterval, DateTime referenceTime)
    {
      Interval = newInterval;
      CalculateNextTime(referenceTime);
    }
  }
}
