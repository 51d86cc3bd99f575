/*
 * Names the elements of the package.xml manifest and, for folders extracted from NuGet packages,
 * renames each percent-escaped file or folder to its unescaped name, walking the folder tree depth
 * first.
 */
using System;
using System.IO;

namespace PackageManager
{
    public partial class Package
    {
        // Manifest (package.xml) written by Updater.Shared.PackageCreator and read by this class.
        public const string INFO_FILENAME = "package.xml";
        public const string INFO_NODE_VERSION = "version";
        public const string INFO_NODE_FILEVERSION = "fileversion";
        public const string INFO_NODE_PACKAGE = "package";
        public const string INFO_NODE_PAYLOAD = "payload";
        public const string INFO_NODE_FILES = "files";
        public const string INFO_NODE_FILE = "file";
        public const string INFO_NODE_FILENAME = "name";
        public const string INFO_NODE_DESTINATIONPATH = "destinationpath";
        public const string INFO_NODE_CRC32 = "crc32";
        public const string INFO_NODE_FILESIZE = "size";
        public const string INFO_NODE_FILETIMESTAMP = "timestamp";
        public const string INFO_NODE_COMPONENT = "component";

        /// <summary>
        /// NuGet stores names escaped (e.g. "My%20File.txt"): gives the extracted files and folders their real names.
        /// </summary>
        private void FixNugetNames(string folder)
        {
            // The entries are read into an array before the loop starts, so moving one of them
            // does not disturb the iteration.
            foreach (string path in Directory.GetFileSystemEntries(folder))
            {
                string name = Path.GetFileName(path);
                string realName = Uri.UnescapeDataString(name);
                string target = path;
                // Renaming is skipped when unescaping changes nothing or yields ".", ".." or a
                // name holding a path separator, so an entry like "a%2Fb" is never moved out of
                // its folder.
                if (realName != name && realName != "." && realName != ".." && Path.GetFileName(realName) == realName)
                {
                    target = Path.Combine(folder, realName);
                    if (Directory.Exists(path))
                        Directory.Move(path, target);
                    else
                        File.Move(path, target);
                }
                // Recursion follows the new name, so the contents of a renamed folder are fixed
                // too.
                if (Directory.Exists(target))
                    FixNugetNames(target);
            }
        }
    }
}
