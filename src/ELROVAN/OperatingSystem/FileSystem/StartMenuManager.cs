/*
 * Builds start-menu entries lazily, first from the all-users Programs folder and then from the
 * current user's, leaving out entries whose resolved executable file name is in the ignore list.
 * TraverseStartMenu walks a folder depth-first, files before subfolders, and turns visible .exe,
 * .ini and .lnk files into FileSystemShortcut objects. For links it tries a chain of icon sources
 * until one yields bytes. SetIconData keeps the raw bytes and their Base64 text in step, and the
 * empty Icon string is what each fallback tests. Nothing is read from disk until the result is
 * enumerated.
 */
using ELROVAN.OperatingSystem.FileSystem.Links;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;




namespace ELROVAN.OperatingSystem.FileSystem
{
    public static class StartMenuManager
    {
        /// <summary>
        /// Reads one key from an ini-format file into retVal and writes the given default, here
        /// empty, when the section or key is missing.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileString(String section, String key, String def, StringBuilder retVal, int size, String filePath);

        public static string RootDirectoryPrograms => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);

        public static string RootDirectoryCommonPrograms => System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonPrograms);

        /// <param name="ignoredApplications">those are specified without preceeding path</param>
        public static IEnumerable<FileSystemShortcut> Collect(List<string> ignoredApplications)
        {
            // The all-users folder comes first, so its entries precede the user's entries in the
            // result.
            var commonPrograms = RootDirectoryCommonPrograms;
            foreach (var shortcut in StartMenuManager.TraverseStartMenu(new DirectoryInfo(commonPrograms)))
            {
                // List.Contains compares exactly, including case, against the file name only: .exe
                // entries are matched on their own name and .lnk entries on their target's name.
                if (ignoredApplications.Contains(shortcut.ResolvedExecutable))
                    continue;
                shortcut.IsAllUsers = true;
                yield return shortcut;
            }
            // Entries from the current user's folder are marked IsAllUsers = false.
            var subPrograms = RootDirectoryPrograms;
            foreach (var shortcut in StartMenuManager.TraverseStartMenu(new DirectoryInfo(subPrograms)))
            {
                if (ignoredApplications.Contains(shortcut.ResolvedExecutable))
                    continue;
                shortcut.IsAllUsers = false;
                yield return shortcut;
            }
        }


        /// <summary>
        /// A null array gives Icon "", never null, so callers can test either Icon == "" or
        /// IsNullOrEmpty to decide whether to try the next icon source.
        /// </summary>
        private static void SetIconData(FileSystemShortcut shortcut, byte[] icondata)
        {
            shortcut.IconBytes = icondata;

            if (icondata != null)
            {
                shortcut.Icon = Convert.ToBase64String(icondata);
            }
            else
            {
                shortcut.Icon = "";
            }
        }

        /// <summary>
        /// Recurses depth-first: the files of root are yielded first, then the full contents of
        /// each subfolder in turn.
        /// </summary>
        private static IEnumerable<FileSystemShortcut> TraverseStartMenu(DirectoryInfo root)
        {

            FileInfo[] files = null;
            int iconIndex = 0;

            // A folder that is unreadable or missing leaves files null, and the guard below then
            // skips both its files and its subfolders.
            try
            {
                files = root.GetFiles("*.*");
            }
            catch (UnauthorizedAccessException e)
            {
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
            }

            if (files != null)
            {

                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo file = files[i];
                    // Reset for every file because the .lnk branch can overwrite iconIndex from a
                    // comma suffix in the target.
                    iconIndex = 0;
                    if (file.Attributes.HasFlag(FileAttributes.Hidden))
                        continue;

                    // Lower-casing the extension lets ".LNK" or ".Exe" match the cases below.
                    switch (file.Extension.ToLower())
                    {
                        #region exe
                        // Plain executables get no icon data; both the path and the resolved name
                        // come from the file itself.
                        case ".exe":
                            var executable = new FileSystemShortcut();
                            executable.ShortcutName = Path.GetFileNameWithoutExtension(file.Name);
                            executable.Arguments = "";
                            executable.WorkingDirectory = "";
                            executable.ExecutablePath = file.FullName;
                            executable.ResolvedExecutable = file.Name;
                            executable.Location = root.FullName;
                            yield return executable;
                            break;
                        #endregion
                        #region ini
                        // Reads the URL from the InternetShortcut section and asks for that URL's
                        // icon. If none is found, it falls back to the icon of its extension's
                        // file type; for example, a URL ending in "report.pdf" falls back to the
                        // icon for ".pdf".
                        case ".ini":
                            var ini = new FileSystemShortcut();
                            byte[] iniIcon;
                            // Values longer than the 255-character buffer are cut to fit by
                            // GetPrivateProfileString.
                            StringBuilder retVal = new StringBuilder(255);
                            ini.ExecutablePath = file.FullName;
                            ini.Arguments = "";
                            ini.WorkingDirectory = "";
                            GetPrivateProfileString("InternetShortcut", "URL", "", retVal, retVal.Capacity, file.FullName);
                            iniIcon = IconExtractor.GetIconForFile(retVal.ToString(),0 , new int[] { 16, 32 });
                            StartMenuManager.SetIconData(ini, iniIcon);
                            if (ini.Icon == "")
                            {
                                iniIcon = IconExtractor.GetIconFromFiletype(Path.GetExtension(retVal.ToString()), new int[] { 16, 32 });
                                StartMenuManager.SetIconData(ini, iniIcon);
                            }
                            ini.Location = root.FullName;
                            ini.ShortcutName = Path.GetFileNameWithoutExtension(file.Name);
                            yield return ini;
                            break;
                        #endregion
                        #region lnk
                        // Icon sources are tried in this order: a .ico icon path loaded directly,
                        // then the icon path with its index, then the file-type icon of that
                        // path's extension, then the target (a folder uses folder.ico), and
                        // finally the file-type icon of the target's extension.
                        case ".lnk":
                            ShellLink link = new ShellLink(file.FullName);
                            var shortcut = new FileSystemShortcut();
                            // Each IconPath read calls the shell again and expands environment
                            // variables once more.
                            if (!String.IsNullOrEmpty(link.IconPath))
                            {
                                if (File.Exists(link.IconPath))
                                {
                                    if (Path.GetExtension(link.IconPath).ToLower().Equals(".ico"))
                                    {
                                        // GetIconForFile incorrectly handles .ico
                                        // Don't know why. But we need to handle
                                        // those right here.
                                        try
                                        {
                                            using (Icon icoFile = new Icon(link.IconPath))
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                icoFile.Save(ms);
                                                // Passes the same size list, {16, 32}, that every
                                                // other icon call here uses.
                                                byte[] icoBytes = IconExtractor.GetSubIconBytes(ms.ToArray(), new int[] { 16, 32 });
                                                StartMenuManager.SetIconData(shortcut, icoBytes);
                                                // Twenty Base64 characters encode only 15 bytes,
                                                // which is too little to be usable icon data, so the
                                                // result is cleared and the later sources are tried.
                                                if (shortcut.Icon.Length < 20)
                                                {
                                                    shortcut.Icon = "";
                                                    shortcut.IconBytes = null;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Do nothing, we should be able to get
                                            // the icon from the next code block
                                        };
                                    }

                                    // Reached when the icon path is not a .ico file, or when the
                                    // .ico step threw or gave too little data.
                                    if (String.IsNullOrEmpty(shortcut.Icon))
                                    {
                                        var icon = IconExtractor.GetIconForFile(link.IconPath, link.IconIndex, new int[] { 16, 32 });
                                        StartMenuManager.SetIconData(shortcut, icon);

                                        if (String.IsNullOrEmpty(shortcut.Icon))
                                        {
                                            icon = IconExtractor.GetIconFromFiletype(Path.GetExtension(link.IconPath), new int[] { 16, 32 });
                                            StartMenuManager.SetIconData(shortcut, icon);
                                        }
                                    }
                                }
                            }

                            // .lnk does not contain the proper icon if there is no .IconPath
                            if (String.IsNullOrEmpty(shortcut.Icon))
                            {
                                // In cases where .IconPath is null, we check the target for the icon, 
                                // if the target is a directory, we use folder icon,
                                // if it is a file, we use proper icon
                                if (String.IsNullOrEmpty(link.Target))
                                {
                                    // might be a special case URI like "Microsoft.WindowsCalculator_80bbb85hra4ca!app" for calculator
                                    // https://stackoverflow.com/questions/28610704/retrieve-icon-for-metro-windows-store-app
                                }
                                else
                                {
                                    // The working copy may be replaced below, while link.Target
                                    // itself stays untouched for ResolvedExecutable.
                                    string iconTarget = link.Target;
                                    // The folder.ico path keeps %SystemRoot% unexpanded; it is
                                    // expanded just before the icon lookup.
                                    if (System.IO.Directory.Exists(link.Target))
                                    {
                                        // .lnk was pointing to a folder
                                        iconTarget = "%SystemRoot%\\system32\\folder.ico";
                                    }

                                    // Target and iconPath can contain environment variables
                                    // We chack to see if Target contains a comma, 
                                    // Target can contain index of icon (integer id) from file, before splliting into array
                                    // We check splitArray length to confirm it contained an icon id
                                    var splitArray = iconTarget.Split(',');
                                    // For "C:\tools\app.dll,3" the parts are the path and "3",
                                    // giving index 3. A target without a comma keeps index 0. With
                                    // two or more commas the index also stays 0, and only the text
                                    // before the first comma is used. An unparsable suffix sets
                                    // the index to 0.
                                    if (splitArray.Length == 2)
                                    {
                                        int.TryParse(splitArray[1], out iconIndex);
                                    }

                                    byte[] icon = IconExtractor.GetIconForFile(Environment.ExpandEnvironmentVariables(splitArray[0]), iconIndex, new int[] { 16, 32 });
                                    StartMenuManager.SetIconData(shortcut, icon);
                                    if (String.IsNullOrEmpty(shortcut.Icon))
                                    {
                                        // The file-type lookup uses the extension of the
                                        // unexpanded path before any comma.
                                        icon = IconExtractor.GetIconFromFiletype(Path.GetExtension(splitArray[0]), new int[] { 16, 32 });
                                        StartMenuManager.SetIconData(shortcut, icon);
                                    }

                                }



                            }

                            // ExecutablePath holds the .lnk file itself, not its target; the
                            // target only shows up as ResolvedExecutable.
                            shortcut.ExecutablePath = file.FullName;
                            shortcut.WorkingDirectory = link.WorkingDirectory;
                            shortcut.ShortcutName = Path.GetFileNameWithoutExtension(file.Name);
                            shortcut.Arguments = link.Arguments;
                            shortcut.Location = root.FullName;
                            // This is the name Collect compares with the ignore list; an empty
                            // target gives an empty name.
                            shortcut.ResolvedExecutable = Path.GetFileName(link.Target);
                            // The COM object is released before yielding, so a paused consumer
                            // does not keep it alive.
                            link.Dispose();
                            yield return shortcut;
                            break;
                        #endregion
                        default:
                            break;
                    }
                }

                // Subfolders are visited only after all files of root, each one fully before the
                // next.
                var folders = root.GetDirectories();

                foreach (var folder in folders)
                {
                    // Re-yields each entry from the recursive walk, so the caller sees one flat
                    // sequence.
                    foreach (var shortcut in StartMenuManager.TraverseStartMenu(folder))
                    {
                        yield return shortcut;
                    }
                }
            }
        }
    }



}
