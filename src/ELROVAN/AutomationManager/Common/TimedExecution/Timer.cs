/*
 * Runs registered timed tasks from one System.Timers.Timer that ticks every 100 ms. Register
 * switches it on, and it is switched off once the list is emptied. On each tick, Execute sorts the
 * list and runs every task whose next UTC time has been reached. All reads and changes of the task
 * list go through one lock object, so registering, removing, status queries and tick handling do
 * not interleave. Tasks are found by their Guid ID, or by name in one RunTaskAsap overload.
 */
using System;
using System.Linq;

namespace ELROVAN.AutomationManager.Common.TimedExecution
{
    public partial class Timer
    {
        private readonly System.Timers.Timer _timer;
        public static DateTime CurrentUtcDateTime => DateTime.UtcNow;

        public string Name { get; private set; }

        public bool IsRunning => _timer.Enabled;

        private TimedTaskList TimedTasks { get; set; }

        private readonly object _lockMe = new object();

        public Timer(string name)
        {
            Name = name;
            TimedTasks = new TimedTaskList();
            // The timer raises Elapsed on a thread-pool thread and stays off until the first
            // Register.
            _timer = new System.Timers.Timer(100) { Enabled = false };
            _timer.Elapsed += Execute;
        }

        public override string ToString()
        {
            return Name;
        }

        private void Execute(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (TimedTasks.Count <= 0) return;
            // The time is read once, so every task in this tick is compared with, and handed, the
            // same instant; a task due at 12:00:00.050 runs on a tick that reads 12:00:00.100.
            DateTime utcNow = CurrentUtcDateTime;
            lock (_lockMe)
            {
                TimedTasks.Sort();
                foreach (var task in TimedTasks.Where(t => t.NextUtcDateTime <= utcNow))
                    task.Execute(new TimedExecutionArgs(TimedExecutionReasonType.TIMER, utcNow, task.Interval));
            }
        }

        public bool TaskExists(Guid taskID)
        {
            lock (_lockMe)
                return TimedTasks.FirstOrDefault(t => t.ID.Equals(taskID)) != null;
        }

        public Guid Register(string name, TimedExecution execution, TimeSpan interval)
        {
            return Register(name, execution, CurrentUtcDateTime, interval);
        }

        public Guid Register(string name, TimedExecution execution, DateTime starttime, TimeSpan interval)
        {
            TimedTask task;
            Guid id;
            // Ticks are stopped before the lock is taken and are turned back on inside it, after
            // the task is added.
            _timer.Enabled = false;
            lock (_lockMe)
            {
                task = new TimedTask(this, name, execution, starttime, interval);
                TimedTasks.Add(task);
                id = task.ID;
                _timer.Enabled = true;
            }

            return id;
        }

        public void Unregister(Guid taskID)
        {
            lock (_lockMe)
            {
                var timedTask = TimedTasks.FirstOrDefault(t => t.ID.Equals(taskID));
                if (timedTask != null)
                    TimedTasks.Remove(timedTask);
                // Ticks stop when the last task is removed and otherwise stay on, even if no task
                // had this ID.
                _timer.Enabled = TimedTasks.Count > 0;
            }
        }

        public void UnregisterAll()
        {
            lock (_lockMe)
            {
                TimedTasks.RemoveAll(p => true);
                _timer.Enabled = false;
            }
        }

        public void TasksCompletedStatus(out int taskCount, out int tasksCompleted)
        {
            lock (_lockMe)
            {
                taskCount = TimedTasks.Count;
                tasksCompleted = 0;
                // A task counts as completed when it is not busy, so idle tasks waiting for their
                // next time are included.
                var timedTaskList = TimedTasks.Where(t => !t.IsBusy);
                tasksCompleted = timedTaskList.Count();
            }
        }

        public void RunTaskAsap(Guid taskID)
        {
            lock (_lockMe)
            {
                var timedTask = TimedTasks.FirstOrDefault(t => t.ID.Equals(taskID));
                SetNextExecutionTimeAsap(timedTask);
            }
        }

        public void RunTaskAsap(string name)
        {
            lock (_lockMe)
            {
                // If several tasks share a name, only the first match in the list's current order
                // is chosen.
                var timedTask = TimedTasks.FirstOrDefault(t => t.Name.Equals(name));
                SetNextExecutionTimeAsap(timedTask);
            }
        }
    }
}
