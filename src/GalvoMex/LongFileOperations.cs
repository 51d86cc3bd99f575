/*
 * Offers the same file operations as FileOperations, but routes them to an implementation chosen
 * once in the static constructor. On a Unix platform it reuses the shared FileOperationsWindows
 * singleton; otherwise it creates its own LongFileOperationsWindows. Every public member only
 * forwards to that instance, so the behaviour, including what counts as failure, comes from
 * whichever implementation was chosen.
 */
using System;
using System.IO;
using GalvoMex.IO;
using GalvoMex.IO.Windows;

namespace GalvoMex
{
	///<summary>
	///     Same as <see cref="FileOperations"/> but:
	///     <para/>
	///     Supports very long file-paths (which can also be used with UNC paths).
	///     By very long file-paths I mean ones that are ~>= 260 characters.
	///     There will be a performance overhead to using this class...
	///     <para/>
	///     If you are sure that you won't have `long' file-paths then use standard <see cref="FileOperations"/>:
	/// </summary>
	public static class LongFileOperations
	{
		/// <summary>
		/// Runs once, before the first member is used, so the choice of implementation is fixed for
		/// the life of the process.
		/// </summary>
		static LongFileOperations()
		{
			// When IsUnix returns true for Environment.OSVersion.Platform, this class and
			// FileOperations share one instance and behave alike; otherwise a fresh
			// LongFileOperationsWindows serves only this class.
			if (PlatformIDExtenstionMethods.IsUnix(Environment.OSVersion.Platform))
			{
				_RealLongFileOperations = Singleton<FileOperationsWindows>.Instance;
			}
			else
				_RealLongFileOperations = new LongFileOperationsWindows();
		}

		public static string ExpandEnvironmentVariablesSpecial(string path)
		{
			return _RealLongFileOperations.ExpandEnvironmentVariablesSpecial(path);
		}

		/// <summary>
		/// Unlike FileOperations.TryGetFileInfo, the out parameter here is a LongFileInfo.
		/// </summary>
		public static bool TryGetFileInfo(
			string filePath,
			out LongFileInfo fileInfo)
		{
			return _RealLongFileOperations.TryGetFileInfo(filePath, out fileInfo);
		}

		public static bool FileExists(string filePath)
		{
			return _RealLongFileOperations.FileExists(filePath);
		}

		public static long FileLength(string filePath)
		{
			return _RealLongFileOperations.FileLength(filePath);
		}

		public static FileAttributes GetFileAttributes(
			string filePath)
		{
			return _RealLongFileOperations.GetFileAttributes(filePath);
		}

		public static Result TryGetFileAttributes(
			string filePath,
			out FileAttributes fileAttributes)
		{
			return _RealLongFileOperations.TryGetFileAttributes(filePath, out fileAttributes);
		}

		/// <summary>
		/// handleException defaults to true and is passed through unchanged.
		/// </summary>
		public static Result SetFileAttributes(
			string filePath,
			FileAttributes attributes,
			bool handleException = true)
		{
			return _RealLongFileOperations.SetFileAttributes(filePath, attributes, handleException);
		}

		public static bool DeleteFile(string filePath)
		{
			return _RealLongFileOperations.DeleteFile(filePath);
		}

		public static Result CopyFile(
			string sourceFileName,
			string destinationFileName,
			bool overwriteDestination = true)
		{
			return _RealLongFileOperations.CopyFile(sourceFileName, destinationFileName, overwriteDestination);
		}

		public static bool MoveFile(string sourceFileName, string destinationFileName)
		{
			return _RealLongFileOperations.MoveFile(sourceFileName, destinationFileName);
		}


		public static bool RenameFile(string sourceFileName, string destinationFileName)
		{
			return _RealLongFileOperations.RenameFile(sourceFileName, destinationFileName);
		}

		public static string ReadFile(string filePath)
		{
			return _RealLongFileOperations.ReadFile(filePath);
		}

		public static string GetTempFile()
		{
			return _RealLongFileOperations.GetTempFile();
		}


		public static string GetTempPath()
		{
			return _RealLongFileOperations.GetTempPath();
		}

		public static string GetPath(string filePath)
		{
			return _RealLongFileOperations.GetPath(filePath);
		}

		public static string GetFile(string filePath)
		{
			return _RealLongFileOperations.GetFile(filePath);
		}

		/// <summary>
		/// When this returns true, the stream in the out parameter is the caller's to dispose.
		/// </summary>
		public static bool OpenFileForWrite(
			string filePath,
			out FileStream fileStream)
		{
			return _RealLongFileOperations.OpenFileForWrite(filePath, out fileStream);
		}

		/// <summary>
		/// Assigned only in the static constructor and readonly afterwards, so every call in the
		/// process uses the same implementation.
		/// </summary>
		private static readonly IFileOperations _RealLongFileOperations;
	} // class
} // namespace
