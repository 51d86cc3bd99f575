using System.Collections.Generic;
using System.IO;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    /// <summary>
    /// What <see cref="PackageCreator"/> puts into a package.
    /// </summary>
    public class PackageCreationSettings
    {
        /// <summary>Password of password-protected packages; the installer opens packages with it.</summary>
        public const string PASSWORD = "Qu4m3n14-M4rk3tpl4c3-P4ck4g3";

        public PackageCreationSettings()
        {
            TaskletFileNames = new List<string>();
            Version = string.Empty;
        }

        /// <summary>Folder whose files (with subfolders) become the package's component files.</summary>
        public DirectoryInfo ComponentFolder { get; set; }

        /// <summary>Folder holding the tasklet files named in <see cref="TaskletFileNames"/>.</summary>
        public DirectoryInfo TaskletFolder { get; set; }

        public List<string> TaskletFileNames { get; set; }

        /// <summary>Package version, e.g. "1.2.0.3".</summary>
        public string Version { get; set; }

        public FileInfo TargetFile { get; set; }

        public FileInfo EulaFile { get; set; }

        public FileInfo ReleaseNotes { get; set; }

        public bool PasswordProtected { get; set; }
    }

    /// <summary>
    /// Folder names used in packages: the tasklet folder and the destinations of component files.
    /// </summary>
    public static class Folders
    {
        public const string TASKLETS = "tasklets";
        public const string SYSTEM = "system";
        public const string CONSOLE = "console";
        public const string INSTALLATION = "installation";
    }
}
