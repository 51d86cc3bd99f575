using System;
using System.IO;

namespace GalvoMex.IO.Windows
{
	internal partial class LongDirectoryWindows
	{
		private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;

		/// <summary>
		/// Deletes a directory; with <paramref name="recursive"/> its files and subdirectories first
		/// (junctions and symbolic links are removed, not followed).
		/// </summary>
		internal bool DeleteDirectory(string path, bool recursive)
		{
			if (recursive)
			{
				foreach (var entry in LongHelper.FindDirectoriesOrFiles(path, "*", SearchOption.TopDirectoryOnly, true, true))
				{
					if (!entry.IsFolder)
					{
						LongFile.Delete(entry.Path);
					}
					else if ((entry.FindData.dwFileAttributes & FILE_ATTRIBUTE_REPARSE_POINT) != 0)
					{
						RemoveDirectory(entry.Path);
					}
					else
					{
						DeleteDirectory(entry.Path, true);
					}
				}
			}

			RemoveDirectory(path);
			return true;
		}

		private static void RemoveDirectory(string path)
		{
			if (!Interop.RemoveDirectory(LongHelper.GetLongWin32Path(path)))
			{
				LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(path));
			}
		}

		/// <summary>
		/// Gets the length of the root of a path: "C:\" (3), "\\server\share" or the same with the \\?\ and \\?\UNC\ prefixes.
		/// </summary>
		internal int GetRootLength(string path)
		{
			int length = path.Length;
			int i = 0;
			int volumeSeparatorLength = 2;
			int uncRootLength = 2;

			bool extended = path.StartsWith(@"\\?\", StringComparison.Ordinal);
			bool extendedUnc = path.StartsWith(@"\\?\UNC\", StringComparison.Ordinal);
			if (extended)
			{
				if (extendedUnc)
				{
					uncRootLength = @"\\?\UNC\".Length;
				}
				else
				{
					volumeSeparatorLength += @"\\?\".Length;
				}
			}

			if ((!extended || extendedUnc) && length > 0 && IsDirectorySeparator(path[0]))
			{
				i = 1;
				if (extendedUnc || (length > 1 && IsDirectorySeparator(path[1])))
				{
					// Skip the server and the share names.
					i = uncRootLength;
					int separators = 2;
					while (i < length && (!IsDirectorySeparator(path[i]) || --separators > 0))
					{
						i++;
					}
				}
			}
			else if (length >= volumeSeparatorLength && path[volumeSeparatorLength - 1] == ':')
			{
				i = volumeSeparatorLength;
				if (length >= volumeSeparatorLength + 1 && IsDirectorySeparator(path[volumeSeparatorLength]))
				{
					i++;
				}
			}

			return i;
		}
	}
}
