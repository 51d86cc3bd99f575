namespace ELROVAN.AutomationManager.ObjectModel.Items
{
    /// <summary>
    /// Identifiers of object model items (used as diagnostic categories).
    /// </summary>
    public static class ItemId
    {
        public const string Accesses = "Accesses";
    }

    /// <summary>
    /// Attribute names of the access rules of security roles.
    /// </summary>
    public static class ItemProperty
    {
        public const string Access = "access";
        public const string LimitTaskDetails = "limitTaskDetails";
        public const string InheritPrimaryTeamAccess = "inheritPrimaryTeamAccess";
        public const string AllowRemoteConsole = "allowRemoteConsole";
        public const string AllowOverrideLaunchWindowOnSchedule = "allowOverrideLaunchWindowOnSchedule";
    }
}
