using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.ComponentModel;

namespace GalvoMex.TaskSystem
{
    #region EventArgs
    /// <summary>
    /// Data needed for an event about a <see cref="GalvoMex.TaskSystem.Task"/> progressing
    /// </summary>
    public class TaskProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The name of the Task this event is about
        /// </summary>
        /// <remarks>Task authors are required to give their tasks <b>unique</b> names to enforce proper dependency resolution</remarks>
        public string TaskName { get; set; }

        /// <summary>
        /// A value between 0-100 that represents the progress of a task
        /// </summary>
        /// <remarks>A special case value of <b>100</b> must be set when a Task is complete to represent the end.
        /// This is required for proper tracking and Task Management</remarks>
        public int Percentage { get; set; }

        /// <summary>
        /// A message giving an indication of what's going on relating to the progress or any other information
        /// </summary>
        /// <remarks>This is useful to display text underneath a progress bar to allow the user to see a log slightly</remarks>
        public string Message { get; set; }
    }

    /// <summary>
    /// Data needed for an event about all <see cref="GalvoMex.TaskSystem.Task"/>'s completing
    /// </summary>
    public class AllTaskCompletedEventArgs : EventArgs { }
    #endregion

    /// <summary>
    /// Represents a pluggable task that can be managed by a <see cref="TaskManager"/>
    /// </summary>
	public abstract class Task
	{
		/// <summary>
		/// Delegate signature for reporting progress of a <see cref="Task"/>
		/// </summary>
		/// <param name="sender">The <see cref="Task"/> who has progress to report</param>
		/// <param name="e">The <see cref="TaskProgressEventArgs"/> that contains more information
		/// about the progress being reported</param>
        public delegate void OnTaskProgress(object sender, TaskProgressEventArgs e);

        /// <summary>
        /// Reports progress for this task
        /// </summary>
        /// <remarks><para>Method for reporting and bubbling up progress for a tasks during execution
        /// </para>
        /// <para>Tasks authors <b>should NOT call report using <see cref="ReportProgress"/> with a special case
        /// percentage value of <b>0</b> or <b>100</b>.</b> Those are reserved for use by the <see cref="Task"/> base for reporting
        /// start and finish for a task</para></remarks>
		public event OnTaskProgress TaskProgress;

        private BackgroundWorker _worker;

        /// <summary>
        /// Waiter used internally for thread synchronization
        /// </summary>
        public System.Threading.ManualResetEvent Waiter { get; private set; }

        /// <summary>
        /// The name of the task
        /// </summary>
        /// <remarks>Task authors are required to give their tasks <b>unique</b> names to enforce proper dependency resolution</remarks>
        public abstract string Name { get; }

        /// <summary>
        /// Entry point for creating tasks. Override this to implement the core functionality
        /// </summary>
        /// <param name="taskRunParameters">an <see cref="object"/> that stops Task Parameters needed by <b>this task only</b>
        /// to run successfully. This information <b>must not</b> be used for passing data to dependent tasks</param>
        /// <returns>Return <c>true</c> if the task ran successfully otherwise; <c>false</c></returns>
        protected abstract bool Execute(object taskRunParameters);

        /// <summary>
        /// The <see cref="Task"/>'s manager.
        /// </summary>
        /// <value>A <see cref="TaskManager"/> object that <b>is</b> assigned when this task is managed. Otherwise returns <c>null</c></value>
        public TaskManager TaskManager { get; set; }

        /// <summary>
        /// The <see cref="Task"/>'s state
        /// </summary>
        /// <value>A <see cref="TaskState"/> enumeration that represents the state of this task</value>
        public TaskState State { get; private set; }

        /// <summary>
        /// The <see cref="Task"/>'s outcome
        /// </summary>
        /// <value>A <see cref="TaskOutcome"/> enumeration that represents whether this task completed successfully. If the task
        /// did not run <seealso cref="TaskOutcome.Unknown"/> is returned</value>
        public TaskOutcome Outcome { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="Task"/>
        /// </summary>
        public Task()
        {
            Waiter = new System.Threading.ManualResetEvent(false);
            State = TaskState.Idle;
            Outcome = TaskOutcome.Unknown;
        }

        /// <summary>
        /// Blocks the current thread until the requested <see cref="Task"/> has completed processing
        /// </summary>
        /// <typeparam name="T">The <see cref="Task"/> to wait for</typeparam>
        /// <returns>Returns the instance of the <see cref="Task"/> it waited for</returns>
        protected T WaitFor<T>() where T: Task
        {
            var returnVal = TaskManager.GetTask<T>();

            returnVal.Waiter.WaitOne();

            return returnVal;
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            ReportProgress(0, "Started Processing");

            var success = Execute(e.Argument);

            e.Result = success;
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            FireProgressChanged(e);
        }

        private void FireProgressChanged(ProgressChangedEventArgs e)
        {
            if (TaskProgress != null)
            {
                TaskProgress(this, new TaskProgressEventArgs { TaskName = this.Name, Percentage = e.ProgressPercentage, Message = (string)e.UserState});
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FireProgressChanged(new ProgressChangedEventArgs(100, $"{Name} Finished Processing"));

            Outcome = e.Error == null && !e.Cancelled && (bool)e.Result ? TaskOutcome.Success : TaskOutcome.Failed;
            State = TaskState.Finished;

            Waiter.Set();
        }

        /// <summary>
        /// Method for reporting and bubbling up progress for a tasks during execution
        /// </summary>
        /// <param name="percentage">An <see cref="int"/> with the between <b>0</b> and <b>100</b></param>
        /// <param name="message">A <see cref="string"/> that gives context around what is being reported or <c>null</c> if there isn't context</param>
        /// <example><code language="cs">
        /// ReportProgress(50, "Half way done");
        /// </code></example>
		protected void ReportProgress(int percentage, string message)
		{
			percentage = Math.Max(0, percentage);
			percentage = Math.Min(100, percentage);
			_worker.ReportProgress(percentage, message);
		}

        /// <summary>
        /// Runs the task on a background worker
        /// </summary>
        /// <param name="taskRunParameters">An <see cref="object"/> that represents any needed parameters for the task to run</param>
        internal void Run(object taskRunParameters)
		{
			_worker = new BackgroundWorker();
			_worker.WorkerReportsProgress = true;
			_worker.WorkerSupportsCancellation = true;
			_worker.DoWork += bw_DoWork;
			_worker.RunWorkerCompleted += bw_RunWorkerCompleted;
			_worker.ProgressChanged += bw_ProgressChanged;
			
			_worker.RunWorkerAsync(taskRunParameters);	
		}
	}

    /// <summary>
    /// This class is responsible for handling the management of <see cref="GalvoMex.TaskSystem.Task"/> objects
    /// </summary>
    /// <remarks>This class looks for tasks that exist in any Type of any Namespace of the <see cref="Assembly"/> that is specified
    /// when you Create the class. It can list the dependencies between <see cref="Task"/> types. It handles the lifetime
    /// management of a <see cref="Task"/> and fires events when all tasks are completed, or when <see cref="Task"/> progress has been made</remarks>
    /// <example>
	/// <code language="cs">
	/// var manager = TaskManager.CreateManager(Assembly.GetExecutingAssembly());
	/// manager.Run(taskRunParameters, true);
    /// </code>
    /// </example>
	public partial class TaskManager
	{
        /// <summary>
        /// The event that signals some progress has been made on any of the tasks managed by this class
        /// </summary>
        private EventHandler<TaskProgressEventArgs> _onTaskProgress;

        /// <summary>
        /// The event that signals that all tasks managed by this class have completed
        /// </summary>
        private EventHandler<AllTaskCompletedEventArgs> _onAllTasksCompleted;

        /// <summary>
        /// A strongly typed collection that allows for quick lookup of a <see cref="Task"/> by its type
        /// </summary>
        Dictionary<Type, Task> _tasks = new Dictionary<Type, Task>();

        /// <summary>
        /// A <see cref="WaitForAllTasks"/> object that represents the task that waits till all <see cref="Task"/> have completed
        /// before notifing its conumsers
        /// </summary>
        WaitForAllTasks _waiterTask = new WaitForAllTasks();

        /// <summary>
        /// Creates a new instance of the <see cref="TaskManager"/>
        /// </summary>
        /// <param name="taskAssembly">The <see cref="Assembly"/> that is used to find <see cref="Task"/> definitions</param>
        /// <returns>Returns a fully initialized <see cref="TaskManager"/></returns>
        public static TaskManager CreateManager(Assembly taskAssembly)
        {
            var returnVal = new TaskManager();

            returnVal.Initialize(taskAssembly);

            return returnVal;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskManager"/>
        /// </summary>
        private TaskManager() { }

        /// <summary>
        /// Initializes the <see cref="TaskManager"/>
        /// </summary>
        /// <param name="taskAssembly"><see cref="Assembly"/> The TaskAssembly to search for tasks in</param>
        private void Initialize(Assembly taskAssembly)
        {
            var types = taskAssembly.GetTypes();

            foreach (var type in types)
            {
                if (!type.IsAbstract && typeof(Task).IsAssignableFrom(type))
                {
                    var t = (Task)Activator.CreateInstance(type);
                    t.TaskManager = this;
					t.TaskProgress += new Task.OnTaskProgress(t_TaskProgress);
                    _tasks.Add(type, t);
                    _waiterTask.Tasks.Add(t);
                }
            }
        }

        /// <summary>
        /// Allows clients to find the dependencies of tasks, that is every <see cref="Task"/> used as a local variable
        /// in the Execute method of another <see cref="Task"/>
        /// </summary>
        /// <returns>A <see cref="List&lt;string&gt;"/> naming each <see cref="Task"/> and the <see cref="Task"/> it depends on</returns>
        public List<string> GetDependencies()
        {
            List<string> unresolvedDependencies = new List<string>();
            var taskType = typeof(Task);

            foreach (var task in _tasks.Keys)
            {
                var members = task.GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic);
                var locals = members.GetMethodBody().LocalVariables;

                foreach (var local in locals)
                {
                    if (local.LocalType == task)
                        continue; // Found ourselves, ignore...

                    if (!taskType.IsAssignableFrom(local.LocalType))
                        continue; // Not a Task...

                    unresolvedDependencies.Add(string.Format("{0} depends on {1}", task.Name, local.LocalType.Name));
                }
            }

            return unresolvedDependencies;
        }

        /// <summary>
        /// Handle <see cref="Task"/> progress events in a context and thread safe way
        /// </summary>
        /// <remarks>This method will safely re-bubble events up the chain in this manager since the tasks are single resolution, 
        /// only 1 of each task can be spawned and the events in the task only fire when that specific task fires.
        /// </remarks>
        /// <param name="sender">The <see cref="Task"/> that fired the event</param>
        /// <param name="e">The <see cref="TaskProgressEventArgs"/> for the event firing</param>
		private void t_TaskProgress(object sender, TaskProgressEventArgs e)
        {
			// Special case for last task to let UX know we're done..
			if (sender is WaitForAllTasks)
			{
				if (e.Percentage == 100)
				{
					var _copy = _onAllTasksCompleted;
					if (_copy != null)
					{
						_onAllTasksCompleted(this, new AllTaskCompletedEventArgs());
					}
				}
				return;
			}

            var progressEventDelegate = _onTaskProgress;
            if (progressEventDelegate == null)
                return;

            var allDelegates = progressEventDelegate.GetInvocationList();
            for (var i = 0; i < allDelegates.Length; i++)
            {
                var handler = (EventHandler<TaskProgressEventArgs>)allDelegates[i];
                var synchronizeInvoke = handler.Target as ISynchronizeInvoke;
                try
                {
                    if (synchronizeInvoke != null && synchronizeInvoke.InvokeRequired)
                    {
                        synchronizeInvoke.Invoke(handler, new object[] { sender, e });
                    }
                    else
                    {
                        handler(sender, e);
                    }
                }
                catch
                {/* Ignore */}
            }
        }

        /// <summary>
        /// Launches the framework and runs all Tasks added in the provided Assembly
        /// </summary>
        /// <param name="taskRunParameters"><see cref="GalvoMex.TaskSystem.Task"/> specific parameters. This <b>should not</b> be used to pass data to
        /// Dependent <see cref="GalvoMex.TaskSystem.Task"/></param>
        /// <param name="waitForFinish">Specifies whether a waiter task is started that fires the all tasks completed event once every
        /// <see cref="GalvoMex.TaskSystem.Task"/> has finished. Run itself always returns immediately</param>
        /// <returns>Always returns <c>true</c></returns>
        public bool Run(object taskRunParameters, bool waitForFinish)
        {
            // Special case for our special WaitAllTask here, because it clobbers the entire point of this function otherwise
            if (waitForFinish && !_tasks.ContainsKey(typeof(WaitForAllTasks)))
            {
                _tasks.Add(typeof(WaitForAllTasks), _waiterTask);
                _waiterTask.TaskProgress += new Task.OnTaskProgress(t_TaskProgress);
            }

            foreach (var task in _tasks.Values)
            {
                if (task == _waiterTask)
                    continue;
                task.Run(taskRunParameters);
            }

            if (waitForFinish)
            {
                _waiterTask.Run(null);
            }

            return true;
        }

        /// <summary>
        /// Gets a copy of a Task that has been passed in the assembly to the class
        /// </summary>
        /// <typeparam name="T">The type of Task to get</typeparam>
        /// <returns>The instance of the <see cref="GalvoMex.TaskSystem.Task"/> if
        /// one is found; otherwise <c>null</c> if no match is found.</returns>
        public T GetTask<T>() where T: Task
        {
            Task returnVal;

            _tasks.TryGetValue(typeof(T), out returnVal);

            return (T)returnVal;
        }

        /// <summary>
        /// A <see cref="Task"/> that waits for all other tasks to complete before notifing it's conumsers
        /// </summary>
        /// <remarks>Please note that although WaitForAllTasks is a <see cref="Task"/>, it is a very special case and
        /// won't properly report percentages. It's purpose is to fire and event for when all of the <see cref="Task"/>
        /// have completed</remarks>
        private partial class WaitForAllTasks : Task
        {
            /// <summary>
            /// A list of all the tasks for the class to wait for
            /// </summary>
            public List<Task> Tasks { get { return _tasks; } }

            private List<Task> _tasks = new List<Task>();

            /// <summary>
            /// The name of the task
            /// </summary>
            public override string Name
            {
                get { return "WaitForAllTasks"; }
            }
        }
	}
}
