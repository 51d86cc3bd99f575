using System;
using System.Collections.Generic;
using System.IO;
using GalvoMex.IO;

namespace GalvoMex
{
	/// <summary>
	/// Class that contains methods to performs operations on long folders
	/// </summary>
	public static class LongFolderOperations
	{
		/// <summary>
		/// Deletes the folder and file in the folder recursively.
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		/// <returns>Whether the delete was successful</returns>
		public static bool DeleteFolder(string folderPath)
		{
			var isSuccessful = false;

			try
			{
				isSuccessful = LongDirectory.Delete(folderPath, recursive: true);
			}
			catch (Exception ex)
			{
				ELROVANDiagnostics.TraceError("DeleteFolder('{0}') Error: {1}", folderPath, ex.Message);
			}

			return isSuccessful;
		}

		/// <summary>
		/// Copies the folder.
		/// </summary>
		/// <param name="sourceFolder">The source folder.</param>
		/// <param name="destFolder">The destination folder.</param>
		/// <returns> True if folders and files are copied successfully, false otherwise.</returns>
		public static bool CopyFolder(string sourceFolder, string destFolder)
		{
			return CopyFolder(sourceFolder, destFolder, (Action<string>)null, (Action<string>)null);
		}

		/// <summary>
		/// Copies the folder.
		/// </summary>
		/// <param name="sourceFolder">The source folder.</param>
		/// <param name="destFolder">The destination folder.</param>
		/// <param name="folderCopied">The method to call when folder is created.</param>
		/// <param name="fileCopied">The method to call when file is copied .</param>
		/// <returns> True if folders and files are copied successfully, false otherwise.</returns>
		public static bool CopyFolder(string sourceFolder, string destFolder, Action<string> folderCopied, Action<string> fileCopied)
		{
			if (string.IsNullOrWhiteSpace(sourceFolder))
			{
				throw new ArgumentNullException("sourceFolder");
			}
			else if (string.IsNullOrWhiteSpace(destFolder))
			{
				throw new ArgumentNullException("destFolder");
			}

			var isSuccessful = false;

			try
			{
				if (LongDirectory.Exists(sourceFolder))
				{
					var folderCreated = false;
					if (CreateFolderPrivate(destFolder, out folderCreated))
					{
						if (folderCopied != null & folderCreated)
						{
							folderCopied(destFolder);
						}

						foreach (var file in LongDirectory.EnumerateFiles(sourceFolder))
						{
							var fileName = Path.GetFileName(file);

							if (fileName != null)
							{
								var destinationFilePath = Path.Combine(destFolder, fileName);

								LongFile.Copy(file, destinationFilePath, overwrite: true);

								if (fileCopied != null)
								{
									fileCopied(file);
								}
							}
						}

						var subFoldersCopied = true;

						foreach (var subFolder in LongDirectory.EnumerateDirectories(sourceFolder))
						{
							var subFolderName = Path.GetFileName(subFolder);

							if (subFolderName != null)
							{
								var destSubFolder = Path.Combine(destFolder, subFolderName);

								subFoldersCopied &= CopyFolder(subFolder, destSubFolder, folderCopied, fileCopied);
							}
						}

						isSuccessful = subFoldersCopied;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Error copying folder '{0}' to '{1}'.", sourceFolder, destFolder);
			}

			return isSuccessful;
		}


		/// <summary>
		/// Moves a folder and all its contents to a new location.
		/// </summary>
		/// <param name="sourceFolderPath">The source folder path.</param>
		/// <param name="destinationFolderPath">The destination folder path.</param>
		/// <returns>
		/// true if folders are successfully moved, false otherwise.
		/// </returns>
		public static bool MoveFolder(string sourceFolderPath, string destinationFolderPath)
		{
			var isSuccessful = false;

			try
			{
				isSuccessful = LongDirectory.Move(sourceFolderPath, destinationFolderPath);
			}
			catch (Exception ex)
			{
				ELROVANDiagnostics.TraceError("MoveFolder('{0}', '{1}') Error: {2}", sourceFolderPath, destinationFolderPath, ex.Message);
			}

			return isSuccessful;
		}

		/// <summary>
		/// Creates the folder.
		/// </summary>
		/// <param name="path">The path of folder or shared directory.</param>
		/// <returns>
		/// true if directory created, false otherwise
		/// </returns>
		public static bool CreateFolder(string path)
		{
			bool createdNew;
			return CreateFolderPrivate(path, out createdNew);
		}

		/// <summary>
		/// Creates the folder structure.
		/// </summary>
		/// <param name="rootFolderPath">The root folder path.</param>
		/// <param name="relativeSubFolders">The relative sub folders.</param>
		/// <returns>
		/// True if the structure (+root folder) if completely created or already created, false otherwise.
		/// </returns>
		public static bool CreateFolderStructure(string rootFolderPath, List<string> relativeSubFolders)
		{
			var isSuccessful = false;

			if (CreateFolder(rootFolderPath))
			{
				isSuccessful = true;

				relativeSubFolders.Sort(StringComparer.InvariantCultureIgnoreCase);

				var lastCreatedSubFolder = string.Empty;

				for (var n = relativeSubFolders.Count - 1; n >= 0; n--)
				{
					if (lastCreatedSubFolder.StartsWith(relativeSubFolders[n] + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}

					if (CreateFolder(Path.Combine(rootFolderPath, relativeSubFolders[n])))
					{
						lastCreatedSubFolder = relativeSubFolders[n];
					}
					else
					{
						isSuccessful = false;
					}
				}
			}

			return isSuccessful;
		}

		/// <summary>
		/// Creates the folder private.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="createdNew">set to true, if a new directory is created, false otherwise.</param>
		/// <returns>
		/// True if directory is created or already exist, false otherwise.
		/// </returns>
		private static bool CreateFolderPrivate(string path, out bool createdNew)
		{
			var isSuccessful = false;
			createdNew = false;

			try
			{
				if (path.Like(@"?:\*"))
				{
					var driveInfo = new DriveInfo(path.Shorten(3));

					if (!driveInfo.IsReady)
					{
						return false;
					}
				}

				if (!LongDirectory.Exists(path))
				{
					LongDirectory.CreateDirectory(path);

					if (LongDirectory.Exists(path))
					{
						createdNew = true;
					}
					else
					{
						return false;
					}
				}

				isSuccessful = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Error creating directory/shared directory '{0}'.", path ?? "<NULL>");
			}

			return isSuccessful;
		}

		/// <summary>
		/// Folders the exists.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		///   <c>true</c> if folder exist, otherwise <c>false</c>.
		/// </returns>
		public static bool FolderExists(string path)
		{
			return LongDirectory.Exists(path);
		}

		/// <summary>
		/// Wrapper to File's attributes.
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		/// <returns>The file's attributes.</returns>
		public static FileAttributes GetFolderAttributes(string folderPath)
		{
			return LongFileOperations.GetFileAttributes(folderPath);
		}

		/// <summary>
		/// Wrapper to File's attributes.
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		/// <param name="folderAttributes">The folder attributes.</param>
		/// <returns>True if attributes are obtained successfully, false otherwise.</returns>
		public static Result TryGetFolderAttributes(string folderPath, out FileAttributes folderAttributes)
		{
			return LongFileOperations.TryGetFileAttributes(folderPath, out folderAttributes);
		}

		/// <summary>
		/// Wrapper to File's attributes.
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		/// <param name="attributes">The attributes.</param>
		/// <returns>True, if attributes are set, false otherwise.</returns>
		public static bool SetFolderAttributes(string folderPath, FileAttributes attributes)
		{
			return (bool)LongFileOperations.SetFileAttributes(folderPath, attributes);
		}
	}
}
