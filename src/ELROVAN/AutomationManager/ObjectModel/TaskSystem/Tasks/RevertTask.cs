namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks
{
    /// <summary>
    /// Names of the revert task that follows a conditional task in a job's task list.
    /// </summary>
    public static class RevertTask
    {
        /// <summary>
        /// The attribute marking a task that has a revert task behind it.
        /// </summary>
        public const string RevertIndicatorAttribute = "HasRevertTask";
    }
}
