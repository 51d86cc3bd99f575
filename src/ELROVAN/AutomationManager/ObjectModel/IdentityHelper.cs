namespace ELROVAN.AutomationManager.ObjectModel
{
    /// <summary>
    /// Locations of the machine's component identity.
    /// </summary>
    public static class IdentityHelper
    {
        /// <summary>
        /// Registry key (HKLM, 32-bit view) whose default value holds the machine's component id when no other location does.
        /// </summary>
        public const string REG_IDLOCATION = @"SOFTWARE\ELROVAN\Identity";
    }
}
