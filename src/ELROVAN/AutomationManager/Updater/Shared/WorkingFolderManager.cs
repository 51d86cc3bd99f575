/*
 * Prepares an empty working folder by deleting any existing folder and recreating it. Any failure
 * goes to ExceptionHandler instead of being thrown to the caller.
 */
using GalvoMex;
using System;
using System.IO;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    static class WorkingFolderManager
    {
        internal static string CreateFolder(string path)
        {
            string strNetworkShare = string.Empty;
            try
            {
                CleanUpFolder(path);
                if (Directory.Exists(path) == true)
                {
                    // CleanUpFolder swallows delete errors, so a folder that still exists here
                    // means cleaning failed. Throwing jumps to the catch below and leaves the
                    // return value empty.
                    throw new IOException("Working folder could not be cleaned: " + path);
                }
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }
                strNetworkShare = path;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            // Returns the path on success and an empty string after any handled failure.
            return strNetworkShare;
        }

        internal static void CleanUpFolder(string path)
        {
            try
            {
                if (Directory.Exists(path) == true)
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
