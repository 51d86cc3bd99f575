namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Direction in which values flow over a parameter link.
    /// </summary>
    public enum LinkType
    {
        None,
        Read,
        Write,
        ReadWrite
    }
}
