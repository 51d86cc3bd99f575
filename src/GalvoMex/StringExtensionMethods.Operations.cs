using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GalvoMex {

	public static partial class StringExtensionMethods {

		/// <summary>Replaces occurrences of a value in a string using the given comparison.</summary>
		/// <param name="original">The string on which to perform the replace operation</param>
		/// <param name="oldValue">The value to search for and replace</param>
		/// <param name="newValue">The value to use as a replacement for any found oldValues</param>
		/// <param name="comparisonType">The type of comparison to use when searching oldValue</param>
		/// <param name="count">The maximum number of replacements; a negative number replaces every occurrence.</param>
		/// <returns>A new string.</returns>
		public static string Replace(this string original, string oldValue, string newValue, StringComparison comparisonType, int count) {
			if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(oldValue) || count == 0) {
				return original;
			}

			var result = new StringBuilder(original.Length);
			int startIndex = 0;
			int foundPos;
			while ((count < 0 || count-- > 0) && (foundPos = original.IndexOf(oldValue, startIndex, comparisonType)) >= 0) {
				result.Append(original, startIndex, foundPos - startIndex).Append(newValue);
				startIndex = foundPos + oldValue.Length;
			}

			return result.Append(original, startIndex, original.Length - startIndex).ToString();
		}

		/// <summary>Converts a string to a boolean (see <see cref="ToBool(string,bool)"/>); <c>false</c> if it cannot be interpreted.</summary>
		public static bool ToBool(this string original) {
			return original.ToBool(false);
		}

		/// <summary>Matches the string against a Visual Basic Like pattern (?, *, #, [charlist], [!charlist]), ignoring case.</summary>
		public static bool Like(this string original, string pattern) {
			return StringLike.Like(original, pattern);
		}

		/// <summary>Gets the short (8.3) form of an existing path; the path itself where the file system has no short names.</summary>
		public static string GetShortFilePath(this string path) {
			if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar != '\\') {
				return path;
			}

			try {
				var buffer = new StringBuilder(NativeMethods.MAX_PATH);
				int length = NativeMethods.GetShortPathName(path, buffer, buffer.Capacity);
				if (length > buffer.Capacity) {
					buffer.Capacity = length;
					length = NativeMethods.GetShortPathName(path, buffer, buffer.Capacity);
				}
				return length > 0 ? buffer.ToString() : path;
			}
			catch (Exception ex) {
				ExceptionHandler.HandleException(ex);
				return path;
			}
		}

		private static class NativeMethods {
			public const int MAX_PATH = 260;

			[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);
		}
	}
}
