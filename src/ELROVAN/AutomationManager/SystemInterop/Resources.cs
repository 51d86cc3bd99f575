namespace ELROVAN.AutomationManager.SystemInterop
{
    /// <summary>
    /// Texts returned by the terminal services queries when no value can be read.
    /// </summary>
    internal static class Resources
    {
        internal const string stringUnknown = "Unknown";

        internal const string stringNoriginID = "No origin ID";
    }
}
