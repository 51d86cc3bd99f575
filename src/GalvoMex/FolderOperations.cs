using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalvoMex
{
    /// <summary>
    /// Extended class for handling folder operation.
    /// </summary>
    public static class FolderOperations
    {
        /// <summary>
        /// Replaces any invalid characters in a folder name with a replacement string.
        /// </summary>
        /// <param name="folderName">The name of a folder that need to be validated.</param>
        /// <param name="replacement">The replacement value for invalid characters in a folder name.</param>
        /// <returns>Returns a folder name where the invalid characters are replaced.</returns>
        public static string ReplaceInvalidFolderNameChars(string folderName, string replacement)
        {
            return FileOperations.ReplaceInvalidFileNameChars(folderName, replacement);
        }

        /// <summary>
        /// Replaces any invalid characters in a folder path with a replacement string.
        /// </summary>
        /// <param name="folderPath">The path of a folder that need to be validated.</param>
        /// <param name="replacement">The replacement value for invalid characters in a folder path.</param>
        /// <returns>Returns a folder path where the invalid characters are replaced.</returns>
        public static string ReplaceInvalidFolderPathChars(string folderPath, string replacement)
        {
            return FileOperations.ReplaceInvalidFilePathChars(folderPath, replacement);
        }

        /// <summary>
        /// Returns a value indicating whether a folder name contains any invalid characters.
        /// </summary>
        /// <param name="folderName">The name of a folder that need to be validated.</param>
        /// <returns>Returns true if the folder name contains any invalid characters; otherwise, false.</returns>
        public static bool ContainsInvalidFolderNameChars(string folderName)
        {
            return FileOperations.ContainsInvalidFileNameChars(folderName);
        }

        /// <summary>
        /// Returns a value indicating whether a folder path contains any invalid characters.
        /// </summary>
        /// <param name="folderPath">The path of a folder that need to be validated.</param>
        /// <returns>Returns true if the folder path contains any invalid characters; otherwise, false.</returns>
        public static bool ContainsInvalidFolderPathChars(string folderPath)
        {
            return FileOperations.ContainsInvalidFilePathChars(folderPath);
        }

        /// <summary>
        /// Deletes a folder specified by the full name.
        /// </summary>
        /// <param name="folderPath">The complete path of a folder to be deleted.</param>
        /// <returns>Returns true if folder is successfully deleted; otherwise false.</returns>
        public static bool DeleteFolder(string folderPath)
        {
            bool isDeleted = false;

            try
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories)
                             .ForEach(
                                 directory =>
                                 {
                                     SetFolderAttributes(directory, FileAttributes.Directory);
                                 }
                             );

                    Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories)
                             .ForEach(
                                 file =>
                                 {
                                     FileOperations.DeleteFile(file);
                                 }
                             );

                    SetFolderAttributes(folderPath, FileAttributes.Directory);
                    Directory.Delete(folderPath, true);
                }

                isDeleted = true;
            }
            catch (Exception exception)
            {
                ELROVANDiagnostics.TraceError("ELROVAN Core: Cannot delete folder \"{0}\", Error: {1}", folderPath, exception.Message);
            }

            return isDeleted;
        }

        /// <summary>
        /// Copies an existing folder to a new folder.
        /// This function doesn't specify file names to be copied.
        /// </summary>
        /// <param name="sourceFolder">The source folder path.</param>
        /// <param name="destFolder">The path of new copied folder.</param>
        /// <returns>Returns true if succeeds; otherwise false.</returns>
        public static bool CopyFolder(string sourceFolder, string destFolder)
        {
            return (bool)CopyFolder(sourceFolder, destFolder, null, null);
        }

        /// <summary>
        /// Copies an existing folder to a new folder.
        /// This function doesn't specify file names to be copied.
        /// </summary>
        /// <param name="sourceFolder">The source folder path.</param>
        /// <param name="destFolder">The path of new copied folder.</param>
        /// <param name="folderCopied">The delegate used to present the folder that just copied.</param>
        /// <param name="fileCopied">The delegate used to represent the file that just copied.</param>
        /// <returns>Returns true if this operation succeeds; otherwise, false.</returns>
        public static Result CopyFolder(string sourceFolder, string destFolder, Action<string> folderCopied, Action<string> fileCopied)
        {
            Result result;

            if (string.IsNullOrWhiteSpace(sourceFolder))
            {
                throw new ArgumentNullException("SrcFolder");
            }

            if (string.IsNullOrWhiteSpace(destFolder))
            {
                throw new ArgumentNullException("DestFolder");
            }

            try
            {
                // Check the source folder exists or not.
                if (FolderExists(sourceFolder) == false)
                {
                    return new FailedResult("Cannot find specified source folder \"{0}\".", sourceFolder);
                }

                // Create the new folder if not exists.
                bool createdNew;
                result = TryCreateFolderPrivate(destFolder, out createdNew);
                if (result == false)
                {
                    return result;
                }
                else if (folderCopied != null && createdNew)
                {
                    folderCopied(destFolder);
                }

                // Copy all files in the source folder.
                foreach (string fileName in Directory.EnumerateFiles(sourceFolder))
                {
                    string destFile = Path.GetFileName(fileName);

                    if (destFile == null)
                    {
                        continue;
                    }

                    destFile = Path.Combine(destFolder, destFile);
                    File.Copy(fileName, destFile, true);

                    if (fileCopied != null)
                    {
                        fileCopied(fileName);
                    }
                }

                foreach (string subDir in Directory.EnumerateDirectories(sourceFolder))
                {
                    string destSubDirName = Path.GetFileName(subDir);

                    if (destSubDirName == null)
                    {
                        continue;
                    }

                    destSubDirName = Path.Combine(destFolder, destSubDirName);
                    result = CopyFolder(subDir, destSubDirName, folderCopied, fileCopied);
                    if (result == false)
                    {
                        return result;
                    }
                }

                result = Result.OKResult;
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception, "ELROVAN Core: Cannot copy folder \"{0}\" to \"{1}\".", sourceFolder, destFolder);

                ExceptionHandler.HandleException(exception, "ELROVAN Core: Cannot copy folder \"{0}\" to \"{1}\".", sourceFolder, destFolder);
            }

            return result;
        }

        /// <summary>
        /// This method tries to create a folder with the specified path.
        /// This method never overwrites the item if the path exists.
        /// </summary>
        /// <param name="path">The folder path to be created.</param>
        /// <returns>True if create a folder successfully; otherwise false.</returns>
        public static Result CreateFolder(string path)
        {
            bool createdNew;
            return TryCreateFolderPrivate(path, out createdNew);
        }

        /// <summary>
        /// Creates all folders and subfolders in the specified path and returns whether all them were successfully created or not.
        /// </summary>
        /// <param name="rootFolderPath">The root folder path. This path must exist.</param>
        /// <param name="relativeSubFolders">The relative sub folder pathes of root folder path.</param>
        /// <returns>Returns true if operation succeeds; otherwise false.</returns>
        public static bool CreateFolderStructure(string rootFolderPath, List<string> relativeSubFolders)
        {
            bool bResult = false;
            string currentNewCreatedPath = string.Empty;
            int j;
            bResult = (bool)CreateFolder(rootFolderPath);
            if (bResult == false)
            {
                return bResult;
            }
            else
            {
                bResult = true;
            }

            // Sort the input sub folders.
            relativeSubFolders.Sort(StringComparer.InvariantCultureIgnoreCase);

            j = relativeSubFolders.Count - 1;

            while (j >= 0)
            {
                if (currentNewCreatedPath.Equals(relativeSubFolders[j], StringComparison.InvariantCultureIgnoreCase) ||
                    currentNewCreatedPath.StartsWith(relativeSubFolders[j].TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    j--;
                    continue;
                }

                if ((bool)CreateFolder(Path.Combine(rootFolderPath, relativeSubFolders[j])))
                {
                    currentNewCreatedPath = relativeSubFolders[j];
                }
                else
                {
                    bResult = false;
                }

                j--;
            }

            return bResult;
        }

        /// <summary>
        /// Moves an existing directory to all new location.
        /// </summary>
        /// <param name="sourceFolderPath">The path of folder to be moved.</param>
        /// <param name="destinationFolderPath">The new path (or folder name) of the folder to be moved.</param>
        /// <returns>Returns true if this operation succeeds; otherwise, false.</returns>
        public static bool MoveFolder(string sourceFolderPath, string destinationFolderPath)
        {
            bool isSuccessful = false;

            try
            {
                Directory.Move(sourceFolderPath, destinationFolderPath);
                isSuccessful = true;
            }
            catch (Exception exception)
            {
                ELROVANDiagnostics.TraceError("ELROVAN Core: Cannot move folder \"{0}\" to \"{1}\", Error: {2}", sourceFolderPath, destinationFolderPath, exception.Message);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Determines whether the specified folder exists.
        /// </summary>
        /// <param name="path">The path of folder to check.</param>
        /// <returns>Returns true if the exists; otherwise false.</returns>
        public static bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public static FileAttributes GetFolderAttributes(string folderPath)
        {
            return FileOperations.GetFileAttributes(folderPath);
        }

        public static Result TryGetFolderAttributes(string folderPath, out FileAttributes folderAttributes)
        {
            return FileOperations.TryGetFileAttributes(folderPath, out folderAttributes);
        }

        /// <summary>
        /// Sets the specified System.IO.FileAttributes of the specified folder.
        /// </summary>
        /// <param name="folderPath">The path to the folder from which attributes are to be set.</param>
        /// <param name="attributes">A bitwise combination of the enumeration values, respectively or simultaneous.</param>
        /// <param name="handleException">Indicates whether ignore the exception or not.</param>
        /// <returns>True if operation succeeds, otherwise false.</returns>
        public static Result SetFolderAttributes(string folderPath, FileAttributes attributes, bool handleException = true)
        {
            return FileOperations.SetFileAttributes(folderPath, attributes, handleException);
        }

        /// <summary>
        /// This method tries to create a folder with the specified path.
        /// This method never overwrites the item if the path exists.
        /// </summary>
        /// <param name="path">The path of the folder being created.</param>
        /// <returns>True if create a folder successfully; otherwise false.</returns>
        private static Result TryCreateFolderPrivate(string path, out bool createdNew)
        {
            Result result;

            createdNew = false;

            try
            {
                bool driveIsReady = !path.Like(@"?:*") || (new DriveInfo(path)).IsReady;

                if (driveIsReady == true)
                {
                    if (Directory.Exists(path) == true)
                    {
                        result = Result.OKResult;
                    }
                    else if (Directory.CreateDirectory(path).Exists == true)
                    {
                        createdNew = true;

                        result = Result.OKResult;
                    }
                    else
                    {
                        result = new FailedResult("ELROVAN Core: Failed to create a folder.");
                    }
                }
                else
                {
                    result = new FailedResult("ELROVAN Core: The drive '{0}' is not ready.", path.Substring(0, 2));
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
            }

            return result;
        }
    }
}
