using GalvoMex;
using Microsoft.Win32;

namespace AddOnImporter
{
    /// <summary>
    /// Settings of the installer.
    /// </summary>
    internal static class Config
    {
        /// <summary>Registry key of the Automation Manager console, holding its datastore connection settings (32-bit view, like the console identity).</summary>
        public static readonly RegistryLocation ConsoleRegistryKey = new RegistryLocation(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\ELROVAN\Automation Manager\Console");
    }
}
