using System;
using System.Linq;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Life cycle state of a <see cref="Task"/>.
    /// </summary>
    public enum TaskState
    {
        Idle,
        Finished
    }

    /// <summary>
    /// Result of a <see cref="Task"/> run.
    /// </summary>
    public enum TaskOutcome
    {
        Unknown,
        Success,
        Failed
    }

    public partial class TaskManager
    {
        /// <summary>
        /// Raised when any managed task reports progress (on the subscriber's thread where it requires so).
        /// </summary>
        public event EventHandler<TaskProgressEventArgs> TaskProgress
        {
            add { _onTaskProgress += value; }
            remove { _onTaskProgress -= value; }
        }

        /// <summary>
        /// Raised when all managed tasks have finished (only when <see cref="Run"/> was called with waitForFinish).
        /// </summary>
        public event EventHandler<AllTaskCompletedEventArgs> AllTasksCompleted
        {
            add { _onAllTasksCompleted += value; }
            remove { _onAllTasksCompleted -= value; }
        }

        private partial class WaitForAllTasks
        {
            /// <summary>
            /// Waits until every other task has finished; succeeds when all of them succeeded.
            /// </summary>
            protected override bool Execute(object taskRunParameters)
            {
                var others = Tasks.Where(task => task != this).ToList();

                foreach (var task in others)
                    task.Waiter.WaitOne();

                return others.All(task => task.Outcome == TaskOutcome.Success);
            }
        }
    }
}
