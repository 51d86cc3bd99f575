/*
 * Implements ILongDirectory directory operations for Windows through a single instance with a
 * private constructor. Most members forward to LongHelper or LongFile, or build a new
 * LongDirectoryInfo on every call, so nothing is kept between calls. The Get methods return arrays
 * filled with ToArray, and the Enumerate methods return LongHelper's sequences as they are.
 * InternalCreateDirectory walks up from the full path to the nearest existing ancestor using
 * Exists. It then creates each missing directory, parents first, through Interop.CreateDirectory.
 * Exists checks extended-prefix share and drive roots with Directory.Exists and hands every other
 * path to LongHelper.PathExists.
 */
using Microsoft.Win32.SafeHandles;
using GalvoMex.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace GalvoMex.IO.Windows
{
	internal partial class LongDirectoryWindows : Singleton<LongDirectoryWindows>, ILongDirectory
	{
		private LongDirectoryWindows()
		{
			//nothing to do
		}

		/// <summary>
		/// Both separator characters are accepted, so mixed-separator paths are split the same way.
		/// </summary>
		internal bool IsDirectorySeparator(char c)
		{
			return (c == LongPath.DirectorySeparatorChar || c == LongPath.AltDirectorySeparatorChar);
		}

		internal void InternalCreateDirectory(string fullPath)
		{
			int length = fullPath.Length;

			// A single trailing separator is ignored, so "C:\a\b\" is processed as "C:\a\b".
			if (length >= 2 && IsDirectorySeparator(fullPath[length - 1]))
				length--;
			int rootLength = GetRootLength(fullPath);

			// Rejects a two-character path whose second character is a separator, for example "\\"
			// alone.
			if (length == 2 && IsDirectorySeparator(fullPath[1]))
				throw new IOException("A unc root is expected.");

			List<string> missingDirectories = new List<string>();
			bool foundExisting = false;
			// Walking back from "C:\a\b", with a root length of 3: "C:\a\b" is tested, the index
			// then skips back past the separator, and "C:\a" is tested next. The walk stops at the
			// first path that exists or once the index drops below the root.
			int index = length - 1;
			while (index >= rootLength && !foundExisting)
			{
				string directory;
				if (!foundExisting)
				{
					directory = fullPath.Substring(0, index + 1);
					if (!Exists(directory))
					{
						missingDirectories.Add(directory);
					}
					else
					{
						foundExisting = true;
					}
				}
				// Moves the index back to the previous separator, and the decrement that follows
				// steps past it, so the next substring holds no trailing separator.
				while (index > rootLength && fullPath[index] != LongPath.DirectorySeparatorChar && fullPath[index] != LongPath.AltDirectorySeparatorChar)
					index--;
				--index;
			}
			if (missingDirectories.Count == 0)
				return;

			// The deepest path was added first, so taking from the end creates the shallowest
			// missing directory first and each parent exists before its child.
			while (missingDirectories.Count > 0)
			{
				string path = missingDirectories[missingDirectories.Count - 1];
				missingDirectories.RemoveAt(missingDirectories.Count - 1);

				// The length limit is checked on each directory just before it is created, so
				// directories created earlier in the loop stay in place.
				if (path.Length >= 32767)
					throw new PathTooLongException("Path is longer than 32767 characters.");

				// The path is passed in the form returned by LongHelper.GetLongWin32Path, while
				// errors are reported through LongHelper.ThrowExceptionForHR with the normal form
				// from GetNormalPath.
				if (!Interop.CreateDirectory(LongHelper.GetLongWin32Path(path), IntPtr.Zero))
				{
					LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(path), 0xB7);
				}
			}
		}

		public void CreateDirectory(string directory)
		{
			InternalCreateDirectory(directory);
		}

		public void Decrypt(string path)
		{
			LongHelper.DecryptFile(path);
		}

		public bool Delete(string path)
		{
			return DeleteDirectory(path, false);
		}

		public bool Delete(string path, bool recursive)
		{
			return DeleteDirectory(path, recursive);
		}

		public void Encrypt(string path)
		{
			LongFile.EncryptFile(path);
		}

		public bool Exists(string dir)
		{
			// "\\?\UNC\" has 8 characters, so the search for a backslash starts at the server
			// name. For "\\?\UNC\srv\share", the first and last backslash from there are both at
			// 11, which marks a share root checked through Directory.Exists on the normal path.
			if (dir.IndexOf(@"\\?\UNC\", StringComparison.Ordinal) == 0)
			{
				int slashIndex = dir.IndexOf(@"\", 8, StringComparison.Ordinal);
				if (dir.LastIndexOf(@"\", dir.Length-1, StringComparison.Ordinal) == slashIndex)
				{
					return Directory.Exists(LongHelper.GetNormalPath(dir));
				}
			}
			else if(dir.IndexOf(@"\\?\", StringComparison.Ordinal)==0)
			{
				// For "\\?\C:\", the first backslash after the 4-character prefix is also the last
				// one, so a drive root is checked directly with the prefix kept.
				int slashIndex = dir.IndexOf(@"\", 4, StringComparison.Ordinal);
				if(dir.LastIndexOf(@"\", dir.Length-1, StringComparison.Ordinal)==slashIndex)
				{
					return Directory.Exists(dir);
				}
			}

		    if (dir.LastIndexOf(@"\", dir.Length - 1, StringComparison.Ordinal) == dir.Length - 1)
		    {
		        // Removes one trailing backslash before LongHelper.PathExists, so "C:\a\" is
		        // checked as "C:\a".
		        dir = dir.Remove(dir.Length - 1);
		    }
		    return LongHelper.PathExists(dir);
		}

		public DateTime GetCreationTime(string dir)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(dir);
			return directory.CreationTime;
		}

		public DateTime GetCreationTimeUtc(string path)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			return directory.CreationTimeUtc;
		}

		public string[] GetDirectories(string dir)
		{
			// ToArray runs the whole search before returning, unlike the Enumerate overloads,
			// which hand back LongHelper's sequence unchanged.
			return LongHelper.FindDirectories(dir).ToArray();
		}

		public string[] GetDirectories(string dir, string searchPattern)
		{
			return LongHelper.FindDirectories(dir, searchPattern).ToArray();
		}

		public string[] GetDirectories(string dir, string searchPattern, SearchOption searchOption)
		{
			return LongHelper.FindDirectories(dir, searchPattern, searchOption).ToArray();
		}

		public IEnumerable<string> EnumerateDirectories(string path)
		{
			return LongHelper.FindDirectories(path);
		}

		public IEnumerable<string> EnumerateDirectories(string path, string searchPattern)
		{
			return LongHelper.FindDirectories(path, searchPattern);
		}

		public IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption)
		{
			return LongHelper.FindDirectories(path, searchPattern, searchOption);
		}

		public string[] GetFiles(string dir)
		{
			return LongHelper.FindFiles(dir).ToArray();
		}

		public string[] GetFiles(string dir, string searchPattern)
		{
			return LongHelper.FindFiles(dir, searchPattern).ToArray();
		}

		public string[] GetFiles(string dir, string searchPattern, SearchOption searchOption)
		{
			return LongHelper.FindFiles(dir, searchPattern, searchOption).ToArray();
		}

		public IEnumerable<string> EnumerateFiles(string path)
		{
			return LongHelper.FindFiles(path);
		}

		public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
		{
			return LongHelper.FindFiles(path, searchPattern);
		}

		public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
		{
			return LongHelper.FindFiles(path, searchPattern, searchOption);
		}

		public DateTime GetLastAccessTime(string dir)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(dir);
			return directory.LastAccessTime;
		}

		public DateTime GetLastAccessTimeUtc(string path)

		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			return directory.LastAccessTimeUtc;
		}

		public DateTime GetLastWriteTime(string dir)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(dir);
			return directory.LastWriteTime;
		}

		public DateTime GetLastWriteTimeUtc(string path)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			return directory.LastWriteTimeUtc;
		}

		public LongDirectoryInfo GetParent(string path)
		{
			// The parent is built from LongPath.GetDirectoryName of the given path.
			return new LongDirectoryInfo(LongPath.GetDirectoryName(path));
		}

		public bool Move(string source, string destination)
		{
			// Directory moves go through the same LongFile.Move call that is used for files.
			return LongFile.Move(source, destination);
		}

		public void SetCreationTime(string path, DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			// The write itself happens in the LongDirectoryInfo property setter; the object is
			// discarded afterwards.
			directory.CreationTime = time;
		}

		public void SetCreationTimeUtc(string path, DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			directory.CreationTimeUtc = time;
		}

		public void SetLastAccessTime(string path, DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			directory.LastAccessTime = time;
		}

		public void SetLastAccessTimeUtc(string path, DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			directory.LastAccessTimeUtc = time;
		}

		public void SetLastWriteTime(string path, System.DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			directory.LastWriteTime = time;
		}

		public void SetLastWriteTimeUtc(string path, System.DateTime time)
		{
			LongDirectoryInfo directory = new LongDirectoryInfo(path);
			directory.LastWriteTimeUtc = time;
		}

		public string[] GetFileSystemEntries(string path)
		{
			return LongHelper.FindFileSystemEntries(path).ToArray();
		}

		public string[] GetFileSystemEntries(string path, string searchPattern)
		{
			return LongHelper.FindFileSystemEntries(path, searchPattern).ToArray();
		}

		public string[] GetFileSystemEntries(string path, string searchPattern, SearchOption searchOption)
		{
			return LongHelper.FindFileSystemEntries(path, searchPattern, searchOption).ToArray();
		}

		public void SetAttributes(string path, System.IO.FileAttributes attributes)
		{
			// The FileAttributes flags are passed as their raw numeric value.
			LongHelper.SetFileAttributes(path, (uint) attributes);
		}
	}
}
