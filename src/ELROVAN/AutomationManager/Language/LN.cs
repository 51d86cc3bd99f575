namespace ELROVAN.AutomationManager.Language
{
    /// <summary>
    /// Texts of the variables model.
    /// </summary>
    public static class LN
    {
        /// <summary>Name of the default variable category (id Guid.Empty), which cannot be removed.</summary>
        public const string LWT83014 = "General";
    }
}
