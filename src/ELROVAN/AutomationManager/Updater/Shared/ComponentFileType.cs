namespace ELROVAN.AutomationManager.Updater.Shared
{
    /// <summary>
    /// Kind of a file in an update package (stored as its number).
    /// </summary>
    public enum ComponentFileType
    {
        Unknown = 0,
        Other = 1,
        Tasklet = 2,
        AgentFile = 3,
        ConsoleFile = 4,
        DispatcherFile = 5,
        InstallationFile = 6,
        SharedSystemFile = 7
    }

    /// <summary>
    /// Reports the progress of a file transfer; returning false stops it.
    /// </summary>
    public delegate bool FileProgressCallback(object sender, FileProgress progress);
}
