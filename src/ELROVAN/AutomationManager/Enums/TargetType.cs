namespace ELROVAN.AutomationManager.Enums
{
    /// <summary>
    /// What a job result row targets.
    /// </summary>
    public enum TargetType
    {
        Agent = 100,
        Team = 400
    }
}
