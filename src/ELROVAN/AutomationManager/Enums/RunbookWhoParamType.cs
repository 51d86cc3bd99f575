namespace ELROVAN.AutomationManager.Enums
{
    /// <summary>
    /// How the value of a runbook parameter that names the "who" of a runbook job is resolved.
    /// </summary>
    public enum RunbookWhoParamType
    {
        ResolveByNamesOfAgents = 0,
        ResolveByNamesOfTeams = 1
    }
}
