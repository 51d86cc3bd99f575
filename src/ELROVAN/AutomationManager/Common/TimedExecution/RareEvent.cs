/*
 * Raises an event at most once per interval, polled every two seconds by a thread-pool timer, with
 * the lock keeping slow handlers from overlapping. With a nonzero preferred time of day, it fires
 * only within an hour of that UTC time.
 */
using System;
using System.Threading;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.TimedExecution
{
  public class RareEvent
  {
    private readonly string _eventName;
    private readonly TimeSpan _interval;
    private readonly TimeSpan _preferredTimeOfDay;
    private DateTime _lastOccurence;
    private readonly System.Threading.Timer _timer;
    private event EventHandler _eventHandler;

    public RareEvent(string eventName, TimeSpan interval, TimeSpan preferredTimeOfDay, DateTime lastOccurence)
    {
      _eventName = eventName;
      _interval = interval;
      _preferredTimeOfDay = preferredTimeOfDay;
      _lastOccurence = lastOccurence;
      _timer = new System.Threading.Timer(OnTimer, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    private void OnTimer(object state)
    {
      try
      {
        lock (this)
        {
          if (DateTime.UtcNow - _lastOccurence > _interval)
          {
            if (_preferredTimeOfDay != default(TimeSpan))
            {
              var now = DateTime.UtcNow;
              // The distance is measured around the clock: a preferred time of 23:30 checked at
              // 00:10 gives 23:20, which is folded to 0:40, so the event fires.
              var timeDelta = (now.TimeOfDay - _preferredTimeOfDay).Duration();
              if (timeDelta > TimeSpan.FromHours(12))
              {
                timeDelta = TimeSpan.FromDays(1) - timeDelta;
              }

              if (!(timeDelta.TotalMinutes < 60))
              {
                return;
              }
            }

            var ev = _eventHandler;
            if (ev != null)
            {
              ev(this, EventArgs.Empty);

              // The occurrence is recorded only after a handler returns; with no subscriber, or
              // when a handler throws, the event stays due and retries on the next tick.
              _lastOccurence = DateTime.UtcNow;
            }
          }
        }
      }
      catch (Exception ex)
      {
        ELROVANDiagnostics.TraceError("Error {0} ", ex);
      }
    }
  }
}
