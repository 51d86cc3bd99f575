namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// The moment a parameter value may be prompted for.
    /// </summary>
    public enum ParameterAction
    {
        /// <summary>When importing a building block.</summary>
        InputValueBB,
        /// <summary>When scheduling a job.</summary>
        InputValueScheduleJob
    }
}
