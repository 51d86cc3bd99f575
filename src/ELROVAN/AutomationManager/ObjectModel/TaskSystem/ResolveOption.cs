namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// How the parameters of a member are prepared when it is added to a <see cref="TaskEcosystem"/>.
    /// </summary>
    public enum ResolveOption
    {
        /// <summary>Parameters are linked only.</summary>
        None,
        /// <summary>The special functions in the parameter values of the added member are replaced by their results.</summary>
        MemberOnly_ParseSpecialFunctions
    }
}
