/*
 * Empties a working folder by deleting it with its contents and recreating it, handing errors to
 * ExceptionHandler rather than throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GalvoMex;

// ReSharper disable SuggestVarOrType_Elsewhere

namespace PackageManager
{
    static class WorkingFolderManager
    {
        internal static string CreateFolder(string path)
        {
            // Stays empty if creation throws, so callers get an empty string on failure.
            var workingFolder = string.Empty;
            try
            {
                CleanUpFolder(path);

                // CleanUpFolder handles its own errors, so a folder it failed to delete is kept
                // and its path still returned.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                workingFolder = path;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return workingFolder;
        }

        internal static void CleanUpFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Recursive, so all files and subfolders go too.
                    Directory.Delete(path,true);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

    } // internal static class WorkingFolderManager
}
