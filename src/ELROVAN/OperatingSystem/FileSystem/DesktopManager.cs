/*
 * Enumerates the entries on the current user's desktop and then on the shared all-users desktop,
 * turning each file and each immediate subdirectory into a FileSystemShortcut with path, name,
 * location and icon data. Collect runs two lazy passes of TraverseDesktop, drops entries whose
 * ResolvedExecutable is in the ignore list and sets IsAllUsers for each pass. TraverseDesktop
 * fills each entry according to the file extension. It reads .url targets through
 * GetPrivateProfileString and .oldlnk targets through ShellLink, and falls back through several
 * IconExtractor lookups until one returns bytes. SetIconData keeps IconBytes and the base64 Icon
 * string in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Collections;
using GalvoMex;
using ELROVAN.Provider;
using ELROVAN.Vantage.Common;
using System.Management;
using ELROVAN.OperatingSystem.FileSystem;
using ELROVAN.OperatingSystem.FileSystem.Links;

namespace ELROVAN.OperatingSystem.FileSystem
{
 public static class DesktopManager
    {
 
        /// <summary>
        /// This method collects the shortcuts on the local desktop
        /// </summary>
        public static IEnumerable<FileSystemShortcut> Collect(List<string> ignoredApplications)
        {
            #region Collect the local user shortcuts

                   // Enumeration is lazy: nothing is read from disk until the caller iterates, and
                   // the all-users pass starts only once the local desktop is exhausted. The
                   // ignore check is an exact, case-sensitive List.Contains. Only .oldlnk entries
                   // get a ResolvedExecutable (a bare name such as tool.exe); other entries keep
                   // the property's default value.
                   foreach (var file in TraverseDesktop(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))))
                   {
                       // This trace runs before the ignore check, so an ignored entry is logged
                       // here and again below.
                       ELROVANDiagnostics.TraceInfo("Local desktop collector, adding shortcut for: " + file.ResolvedExecutable);

                       // Special case where we ignore a collected app
                       if (ignoredApplications.Contains(file.ResolvedExecutable)) 
                       {
                           ELROVANDiagnostics.TraceInfo("Local desktop collector, IGNORING : " + file.ResolvedExecutable + " in all desktop");
                           continue;
                       }

                       // The local pass marks entries false and the all-users pass marks them
                       // true; callers can tell the two sources apart by this flag.
                       file.IsAllUsers = false;

                       // Special case where we need the file to be launch directly
                       if (file.ExecutablePath.ToLower().EndsWith(".oldlnk"))
                       {
                           file.Arguments = string.Empty;
                       }
                       yield return file;
                   }

            #endregion

            #region Collect all users shortcuts

            // This pass mirrors the local one, but it writes no trace lines and leaves Arguments
            // as TraverseDesktop set them.
            foreach (var file in TraverseDesktop(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory))))
            {
                // Special case where we ignore a collected app
                if (ignoredApplications.Contains(file.ResolvedExecutable)) 
                {
                    continue;
                }

                file.IsAllUsers = true;
                yield return file;
            }

            #endregion
        }

  
        /// <summary>
        /// This method sets the icon data; overrides property `Icon` wih base64 if available;
        /// </summary>
        /// <param name="shortcut">FileSystemShortcut object that is populated</param>
        /// <param name="icondata">Raw icondata in bytes</param>
        private static void SetIconData(FileSystemShortcut shortcut, byte[] icondata)
        {
            // A null input clears both values: IconBytes becomes null and Icon becomes "". Callers
            // test for that empty Icon to decide whether to try the next icon source.
            shortcut.IconBytes = icondata;
            shortcut.Icon = icondata == null ? "" : Convert.ToBase64String(icondata);
        }

        #region Win32

        /// <summary>
        /// This Win32 INI reader is used only to pull the URL key out of .url files.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
        
        /// <summary>
        /// Yields one entry per non-hidden file in root, then one per immediate subdirectory,
        /// without descending into those subdirectories. fShortcut is shared by all switch cases,
        /// and each case assigns a fresh object before filling it.
        /// </summary>
        private static IEnumerable<FileSystemShortcut> TraverseDesktop(DirectoryInfo root)
        {
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;

            FileSystemShortcut fShortcut = null;

            // Get each shortcut in the directory
            try
            {
                // On Windows, "*.*" matches every file name, including names without an extension.
                // If access is denied or the directory is missing, files stays null and the method
                // yields nothing, not even subdirectory entries.
                files = root.GetFiles("*.*");
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }

            if (files == null)
                yield break;

            foreach (FileInfo fi in files)
            {
                // Skip hidden files/links
                if (fi.Attributes.HasFlag(FileAttributes.Hidden)) continue;

                // fIndex is reset for each file and is read only by the .oldlnk target parsing
                // below.
                int fIndex = 0;

                // The extension is lower-cased first, so ".LNK" and ".lnk" take the same branch.
                switch (fi.Extension.ToLower())
                {
                    // Handle shortcuts
                    case ".lnk":

                        // The icon is requested for the link file itself at index 0, sized 16 and
                        // 32. WorkingDirectory is the folder holding the link, not the target's
                        // folder. If a step throws, the handler gets the exception and the partly
                        // filled object is still yielded.
                        try
                        {
                            fShortcut = new FileSystemShortcut();
                            fShortcut.ExecutablePath = fi.FullName;
                            fShortcut.WorkingDirectory = fi.DirectoryName;
                            fShortcut.Arguments = "";
                            fShortcut.Location = root.FullName;
                            fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(fi.Name);
                            DesktopManager.SetIconData(fShortcut, IconExtractor.GetIconForFile(fi.FullName, 0, new int[] { 16, 32 }));
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException(e);
                        }

                        yield return fShortcut;

                        break;

                    // Handle symlinks 
                    case ".symlink":
                        // No icon lookup happens here, so Icon stays "" and IconBytes stays null.
                        try
                        {
                            fShortcut = new FileSystemShortcut();
                            fShortcut.ExecutablePath = fi.FullName;
                            fShortcut.WorkingDirectory = "";
                            fShortcut.Arguments = "";
                            fShortcut.Location = root.FullName;
                            fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(fi.Name);
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException(e);
                        }

                        yield return fShortcut;
                        break;

                    // Handle INI Files
                    case ".url":

                        try
                        {
                            fShortcut = new FileSystemShortcut();
                            fShortcut.ExecutablePath = fi.FullName; // Path of the shortcut itself with extension .url
                            fShortcut.WorkingDirectory = "";
                            fShortcut.Arguments = "";
                            // The URL is read from the URL key of the InternetShortcut section
                            // into a 1024-character buffer. A missing key gives the empty default.
                            StringBuilder url = new StringBuilder(1024);
                            DesktopManager.GetPrivateProfileString("InternetShortcut", "URL", "", url, 1024, fi.FullName);
                            fShortcut.Location = root.FullName;
                            fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(fi.Name);
                            DesktopManager.SetIconData(fShortcut, IconExtractor.GetIconForFile(url.ToString(), 0, new int[] { 16, 32 }));

                            if (fShortcut.Icon == "")
                            {
                                DesktopManager.SetIconData(fShortcut, IconExtractor.GetIconFromFiletype(Path.GetExtension(url.ToString()), new int[] { 16, 32 }));
                            }
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException(e);
                        }

                        yield return fShortcut;
                        break;

                    case ".oldlnk":
                        // fShortcut is reset so that a failure before construction leaves it null,
                        // and the check at the end then yields nothing.
                        fShortcut = null;
                        ShellLink linkWrapper = null;
                        try
                        {
                            // The ShellLink is disposed in the finally block whether or not
                            // reading succeeds.
                            linkWrapper = new ShellLink(fi.FullName);

                            fShortcut = new FileSystemShortcut();
                            fShortcut.ExecutablePath = fi.FullName;
                            fShortcut.Arguments = linkWrapper.Arguments;
                            fShortcut.WorkingDirectory = linkWrapper.WorkingDirectory;
                            fShortcut.Location = root.FullName;
                            fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(fi.Name);
                            // Keeps only the target's file name, e.g. C:\Apps\tool.exe becomes
                            // tool.exe; Collect compares this value with the ignore list.
                            fShortcut.ResolvedExecutable = Path.GetFileName(linkWrapper.Target);

                            // The icon search order is: the .ico file at IconPath, then IconPath
                            // at IconIndex, then IconPath's extension, then the target with its
                            // parsed index, then the target's extension.
                            if (!string.IsNullOrEmpty(linkWrapper.IconPath))
                            { 
                                if(File.Exists(linkWrapper.IconPath))
                                {
                                    if (Path.GetExtension(linkWrapper.IconPath).ToLower().Equals(".ico"))
                                    {

                                    try
                                    {
                                            // The .ico file is loaded and saved again into memory
                                            // so that GetSubIconBytes can pick the 16 and 32 pixel
                                            // images from its bytes.
                                            using (Icon t = new Icon(linkWrapper.IconPath))
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                t.Save(ms);
                                                // Icon is cleared first so that a null result from
                                                // GetSubIconBytes leaves it empty and the fallback
                                                // at the next check runs.
                                                fShortcut.Icon = string.Empty;
                                                var iconBytes = IconExtractor.GetSubIconBytes(ms.ToArray(), new[] { 16, 32 });
                                                if(iconBytes != null)
                                                DesktopManager.SetIconData(fShortcut, iconBytes);

                                                // A base64 string shorter than 20 characters encodes
                                                // at most 15 bytes, which is treated as no icon, so
                                                // both values are cleared.
                                                if (fShortcut.Icon.Length < 20)
                                                {
                                                    fShortcut.Icon = "";
                                                    fShortcut.IconBytes = null;
                                                }
                                            }

                                        }
                                        catch { }
                                        
                                    }

                                    if (String.IsNullOrEmpty(fShortcut.Icon))
                                    {
                                        var tempIcon = IconExtractor.GetIconForFile(linkWrapper.IconPath, linkWrapper.IconIndex, new int[] { 16, 32 });
                                        DesktopManager.SetIconData(fShortcut, tempIcon);

                                        if (String.IsNullOrEmpty(fShortcut.Icon))
                                        {
                                            tempIcon = IconExtractor.GetIconFromFiletype(Path.GetExtension(linkWrapper.IconPath), new int[] { 16, 32 });
                                            DesktopManager.SetIconData(fShortcut, tempIcon);
                                        }
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(fShortcut.Icon)) // icon not found from Icon Path
                            {
                                if (!string.IsNullOrEmpty(linkWrapper.Target))
                                {
                                    if (Directory.Exists(linkWrapper.Target)) // special case for shadow, target points to directory and has no , after it. will fail in ParseTarget as there is no index after
                                    {
                                        linkWrapper.Target = @"%SystemRoot%\explorer.exe,0";
                                    }
                                    
                                    // "%SystemRoot%\explorer.exe,0" splits into a path and "0",
                                    // giving fIndex 0. "C:\a\b.exe" gives one part, so fIndex
                                    // stays 0. A non-numeric index also leaves 0. With two or more
                                    // commas the index is ignored and iconPath[0] is the text
                                    // before the first comma.
                                    var iconPath = linkWrapper.Target.Split(',');
                                    if (iconPath.Length == 2) // raw index was given
                                    {
                                        int.TryParse(iconPath[1], out fIndex);
                                    }
                                    
                                    // Environment variables are expanded only in the path part,
                                    // just before the lookup.
                                    var tempIcon = IconExtractor.GetIconForFile(Environment.ExpandEnvironmentVariables(iconPath[0]), fIndex, new int[] { 16, 32 }); ;
                                    DesktopManager.SetIconData(fShortcut, tempIcon);

                                    if (string.IsNullOrEmpty(fShortcut.Icon))
                                    {
                                        tempIcon = IconExtractor.GetIconFromFiletype(Path.GetExtension(iconPath[0]), new int[] { 16, 32 });
                                        DesktopManager.SetIconData(fShortcut, tempIcon);
                                    }


                                }
                            }

                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException(e);
                        }
                        finally
                        {
                            if (linkWrapper != null)
                                linkWrapper.Dispose();
                        }

                        if (fShortcut != null)
                            yield return fShortcut;
                        break;

                    // Any other file gets an icon chosen only by its extension, and Icon starts
                    // empty.
                    default:
                        try
                        {
                            fShortcut = new FileSystemShortcut();
                            fShortcut.ExecutablePath = fi.FullName;
                            fShortcut.WorkingDirectory = "";
                            fShortcut.Arguments = "";
                            fShortcut.Icon = String.Empty;
                            var buffer = IconExtractor.GetIconFromFiletype(Path.GetExtension(fi.Extension.ToLower()), new int[] { 16, 32 });
                            DesktopManager.SetIconData(fShortcut, buffer);
                            fShortcut.Location = root.FullName;
                            fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(fi.Name);
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.HandleException(e);
                        }

                        yield return fShortcut;

                        break;

                } // switch ext

            } // foreach

            // Get all the subdirectories for this directory
            subDirs = root.GetDirectories();

            // Process the sub directories
            foreach (DirectoryInfo subDir in subDirs)
            {
                // Each subdirectory yields one entry for the folder itself, using icon index 3 of
                // shell32.dll, loaded again for every folder. GetFileNameWithoutExtension cuts the
                // name at the last dot, so "My.Files" gets ShortcutName "My".
                byte[] b = IconExtractor.GetIconForFile(Environment.ExpandEnvironmentVariables(@"%systemroot%\system32\shell32.dll"), 3, new int[] { 16, 32 });

                fShortcut = new FileSystemShortcut();
                fShortcut.ExecutablePath = subDir.FullName;
                fShortcut.WorkingDirectory = "";
                fShortcut.Arguments = "";
                fShortcut.Location = root.FullName;
                fShortcut.ShortcutName = Path.GetFileNameWithoutExtension(subDir.Name);
                DesktopManager.SetIconData(fShortcut, b);
                yield return fShortcut;

            }
        } // traverseDesktop

    }
}
