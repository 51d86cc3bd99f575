namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    /// <summary>
    /// Whether an agent asks a dispatcher for the complete dispatcher list (ASK) or keeps the list it has (FIXED).
    /// </summary>
    public enum DispatcherLocationType
    {
        ASK,
        FIXED
    }
}
