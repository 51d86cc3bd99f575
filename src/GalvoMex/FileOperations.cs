/*
 * Static entry point for file and process work. Every file member forwards unchanged to one shared
 * IFileOperations instance taken from Singleton<FileOperationsWindows>, so callers never choose an
 * implementation. The Execute overloads are written here instead: they chain down to the
 * ProcessStartInfo overload that starts the process, and the outer overloads add a message-pumping
 * wait for exit and dispose the process. TryFindFullFilePath expands environment variables and
 * returns rooted paths straight through Path.GetFullPath; otherwise it asks Interop.PathFindOnPath
 * to search the current directory plus any given folders. Most failures come back as a
 * FailedResult rather than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalvoMex.IO;
using GalvoMex.IO.Windows;

namespace GalvoMex
{
	/// <summary>
	///     Does NOT support long file-paths (which can also be used with UNC paths).
	///     By long file-paths I mean ones that are ~>= 260 characters.
	///
	///     If there is a chance that your file-paths might be long use the <see cref="LongFileOperations"/>!
	/// </summary>
	public static class FileOperations
	{
		/// <summary>
		///     Leading path token (upper case) followed by the name of an <see cref="Environment.SpecialFolder"/>, see ExpandEnvironmentVariablesSpecial.
		/// </summary>
		public const string EnvironmentVariables = LongPath.AppDataEnvironmentVariableAllUpper;

		/// <summary>
		/// Forwards to the shared implementation, as the other file members of this class do; the
		/// rule for replacing each invalid character is decided there.
		/// </summary>
		public static string ReplaceInvalidFileNameChars(
			string fileName,
			// ReSharper disable once SuggestBaseTypeForParameter
			string replacement)
		{
			return _RealFileOperations.ReplaceInvalidFileNameChars(fileName, replacement);
		}

		public static string ReplaceInvalidFilePathChars(
			string filePath,
			// ReSharper disable once SuggestBaseTypeForParameter
			string replacement)
		{
			return _RealFileOperations.ReplaceInvalidFilePathChars(filePath, replacement);
		}

		public static bool ContainsInvalidFileNameChars(string fileName)
		{
			return _RealFileOperations.ContainsInvalidFileNameChars(fileName);
		}

		public static bool ContainsInvalidFilePathChars(string filePath)
		{
			return _RealFileOperations.ContainsInvalidFilePathChars(filePath);
		}

		public static string ExpandEnvironmentVariablesSpecial(string path)
		{
			return _RealFileOperations.ExpandEnvironmentVariablesSpecial(path);
		}

		public static bool TryGetFileInfo(
			string filePath,
			out FileInfo fileInfo)
		{
			return _RealFileOperations.TryGetFileInfo(filePath, out fileInfo);
		}

		public static bool FileExists(string filePath)
		{
			return _RealFileOperations.FileExists(filePath);
		}

		public static long FileLength(string filePath)
		{
			return _RealFileOperations.FileLength(filePath);
		}

		public static FileAttributes GetFileAttributes(
			string filePath)
		{
			return _RealFileOperations.GetFileAttributes(filePath);
		}

		/// <summary>
		/// Result-returning form of GetFileAttributes; the attributes come back through the out
		/// parameter.
		/// </summary>
		public static Result TryGetFileAttributes(
			string filePath,
			out FileAttributes fileAttributes)
		{
			return _RealFileOperations.TryGetFileAttributes(filePath, out fileAttributes);
		}

		/// <summary>
		/// handleException defaults to true and is passed straight through; what it changes is
		/// decided by the shared implementation.
		/// </summary>
		public static Result SetFileAttributes(
			string filePath,
			FileAttributes attributes,
			bool handleException = true)
		{
			return _RealFileOperations.SetFileAttributes(filePath, attributes, handleException);
		}

		public static bool DeleteFile(string filePath)
		{
			return _RealFileOperations.DeleteFile(filePath);
		}

		public static Result CopyFile(
			string sourceFileName,
			string destinationFileName,
			bool overwriteDestination = true)
		{
			return _RealFileOperations.CopyFile(sourceFileName, destinationFileName, overwriteDestination);
		}

		public static bool MoveFile(string sourceFileName, string destinationFileName)
		{
			return _RealFileOperations.MoveFile(sourceFileName, destinationFileName);
		}


		public static bool RenameFile(string sourceFileName, string destinationFileName)
		{
			return _RealFileOperations.RenameFile(sourceFileName, destinationFileName);
		}

		public static string ReadFile(string filePath)
		{
			return _RealFileOperations.ReadFile(filePath);
		}

		public static string GetTempFile()
		{
			return _RealFileOperations.GetTempFile();
		}


		public static string GetTempPath()
		{
			return _RealFileOperations.GetTempPath();
		}

		public static string GetPath(string filePath)
		{
			return _RealFileOperations.GetPath(filePath);
		}

		public static string GetFile(string filePath)
		{
			return _RealFileOperations.GetFile(filePath);
		}

		/// <summary>
		/// waitForExit is fixed to true, so this call blocks until the started process ends,
		/// pumping window messages meanwhile, and then reports its exit code.
		/// </summary>
		public static Result Execute(
			string filePath,
			string arguments,
			string workingDirectory,
			ProcessWindowStyle windowStyle,
			bool waitForIdleInput,
			out int exitCode,
			bool forceRunElevated = false)
		{
			return Execute(
				filePath,
				arguments,
				workingDirectory,
				windowStyle,
				waitForIdleInput,
				waitForExit: true,
				exitCode: out exitCode,
				forceRunElevated: forceRunElevated);
		}

		/// <summary>
		/// Same chain, but the exit code goes into a local that is discarded; with waitForExit
		/// false the call returns right after the start, or after the idle wait.
		/// </summary>
		public static Result Execute(
			string filePath,
			string arguments,
			string workingDirectory,
			ProcessWindowStyle windowStyle,
			bool waitForIdleInput,
			bool waitForExit,
			bool forceRunElevated = false)
		{
			int dummyExitCode;
			return Execute(
				filePath,
				arguments,
				workingDirectory,
				windowStyle,
				waitForIdleInput,
				waitForExit,
				exitCode: out dummyExitCode,
				forceRunElevated: forceRunElevated);
		}

		public static Result Execute(
			string filePath,
			string arguments,
			string workingDirectory,
			ProcessWindowStyle windowStyle,
			bool waitForIdleInput,
			bool waitForExit,
			out int exitCode,
			bool forceRunElevated = false)
		{
			// Starts as null so the finally block can tell whether a process was obtained;
			// exitCode stays 0 when the start fails or the process is not awaited.
			Process process = null;
			exitCode = 0;

			Result result;
			try
			{
				result = Execute(
					filePath,
					arguments,
					workingDirectory,
					windowStyle,
					waitForIdleInput,
					out process,
					forceRunElevated);
				// With shell execute, Process.Start can return null, for example when an already
				// running process handles the request; no wait happens then and exitCode remains
				// 0.
				if (result.IsOK &&
					waitForExit &&
					process != null)
				{
					exitCode = WaitForProcessExit(process);
				}
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
				e.HandleException();
			}
			finally
			{
				// Disposing here releases the handle whether the wait finished, was skipped or
				// threw; a process that was not waited on keeps running.
				if (process != null)
				{
					process.Dispose();
				}
			}

			return result;
		}

		/// <summary>
		/// Polls in 25 ms slices and calls Application.DoEvents between them, so the calling UI
		/// thread keeps handling its messages for as long as the child runs.
		/// </summary>
		private static int WaitForProcessExit(Process process)
		{
			do
			{
				// NOTE:
				// We MUST pump messages otherwise the process might never finish AND WaitForExit will never return!
				System.Windows.Forms.Application.DoEvents();
			}
			while (!process.WaitForExit(25));

			// Read only after WaitForExit returned true, so the process has already ended.
			return process.ExitCode;
		}


		/// <summary>
		/// Hands the started process to the caller, who then owns it and must dispose it; on any
		/// failure the out process is null.
		/// </summary>
		public static Result Execute(
			string filePath,
			string arguments,
			string workingDirectory,
			ProcessWindowStyle windowStyle,
			bool waitForIdleInput,
			out Process process,
			bool forceRunElevated = false)
		{
			process = null;

			Result result;
			try
			{
				// UseShellExecute must be true for the Verb below to take effect, and it also lets
				// filePath be anything the shell can open.
				var processStart = new ProcessStartInfo(filePath, arguments)
				{
					UseShellExecute = true,
					WindowStyle = windowStyle,
					WorkingDirectory = workingDirectory
				};

				if (forceRunElevated)
				{
					// "runas" asks the shell to start the program elevated; if the user declines
					// the prompt, Process.Start throws, and that ends in a FailedResult.
					processStart.Verb = "runas";
				}

				result = Execute(processStart, waitForIdleInput, out process);
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
				e.HandleException();
			}

			return result;
		}

		/// <summary>
		/// Lowest-level start that every Execute overload reaches. It returns the live process on
		/// success and clears it on every failure.
		/// </summary>
		public static Result Execute(
			ProcessStartInfo processStart,
			bool waitForIdleInput,
			out Process process)
		{
			process = null;
			Result result;
			try
			{
				try
				{
					process = Process.Start(processStart);
				}
				catch (Exception e)
				{
					// A failure from Process.Start itself returns at once, without
					// e.HandleException(), unlike failures later in this method.
					var failedResult = new FailedResult(e);
					return failedResult;
				}

				// Wait until the GUI window is loaded
				if (waitForIdleInput && process != null)
				{
					// NOTE: WaitForInputIdle does NOT work on a process without a window!
					// So use ONLY on a visible window!
					process.WaitForInputIdle(10000);
				}

				// Reached even when the 10000 ms (10 s) idle wait times out, because the bool
				// returned by WaitForInputIdle is not checked.
				result = Result.OKResult;
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
				e.HandleException();
			}

			// After any failure following the start, the process is disposed and the out parameter
			// is cleared, so callers only ever receive a process together with an OK result.
			if (result.Success == false)
			{
				if (process != null)
				{
					process.Dispose();
					process = null;
				}
			}

			return result;
		}


		/// <summary>
		/// Same wait-and-dispose flow as the path-based overload that takes waitForExit and out
		/// exitCode, but for a ProcessStartInfo the caller builds.
		/// </summary>
		public static Result Execute(
			ProcessStartInfo processStart,
			bool waitForIdleInput,
			bool waitForExit,
			out int exitCode)
		{
			exitCode = 0;

			Process process = null;
			Result result;
			try
			{
				result = Execute(processStart, waitForIdleInput, out process);
				if (result.IsOK &&
					waitForExit &&
					process != null)
				{
					exitCode = WaitForProcessExit(process);
				}
			}
			catch (Exception e)
			{
				result = new FailedResult(e);
				e.HandleException();
			}
			finally
			{
				if (process != null)
				{
					process.Dispose();
				}
			}

			return result;
		}

		public static bool OpenFileForWrite(
			string filePath,
			out FileStream fileStream)
		{
			return _RealFileOperations.OpenFileForWrite(filePath, out fileStream);
		}


		/// <summary>
		/// Passes no extra folders, so the folder list becomes just the current directory followed
		/// by a null entry.
		/// </summary>
		public static Result TryFindFullFilePath(
			string filePath,
			out string fullFilePath)
		{
			return TryFindFullFilePath(
				filePath,
				additionalFoldersToScan: null,
				fullFilePath: out fullFilePath);
		}

		public static Result TryFindFullFilePath(
			string filePath,
			// ReSharper disable once SuggestBaseTypeForParameter
			string[] additionalFoldersToScan,
			// ReSharper disable once RedundantAssignment
			out string fullFilePath)
		{
			// 260 is both the accepted input length and the capacity of the search buffer below.
			const int MAX_PATH = 260;
			Result result;
			fullFilePath = null;

			{
				// Null and empty input both throw ArgumentNullException; these checks sit outside
				// the try, so they reach the caller as exceptions rather than as a FailedResult.
				if (string.IsNullOrEmpty(filePath))
				{
					throw new ArgumentNullException("filePath");
				}

				int len = filePath.Length;
				if (len > MAX_PATH)
				{
					// ReSharper disable once NotResolvedInText
					throw new ArgumentOutOfRangeException("filePath", "File path length is too long (max is ");
				}

				// Example: "%TEMP%\x.txt", when TEMP holds a rooted folder, expands to a rooted
				// path and returns through the GetFullPath branch without any search.
				string rawFilePath = Environment.ExpandEnvironmentVariables(filePath);
				filePath = rawFilePath;

				// Rooted input never reaches the search, so the result here is OK even when
				// nothing exists at that path.
				if (Path.IsPathRooted(filePath))
				{
					// NOTE:
					// Even if the file doesn't exist, GetFullPath STILL works and transforms the path
					fullFilePath = Path.GetFullPath(filePath);
					return Result.OKResult;
				}

				// Union also drops duplicates, so a folder given twice, or the current directory
				// given again, appears only once while the current directory stays first; new
				// string[1] appends a null entry, matching the null that closes the list in the
				// else branch.
				if (additionalFoldersToScan != null)
				{
					// NOTE:
					// The first folder in the list will always be our current folder
					additionalFoldersToScan = new[]{Environment.CurrentDirectory}
						.Union(additionalFoldersToScan)
						.Union(new string[1])
						.ToArray();
				}
				else
				{
					additionalFoldersToScan = new[]{Environment.CurrentDirectory, null};
				}
			}

			try
			{
				// The builder carries the name in, and the resolved path is read back from this
				// same buffer after the call.
				var fullPath = new System.Text.StringBuilder(filePath, MAX_PATH);

				// Have Windows do the search for the full path
				if (Interop.PathFindOnPath(
					// ReSharper disable once AssignNullToNotNullAttribute
					fullPath, additionalFoldersToScan))
				{
					result = Result.OKResult;
					// Trim strips whitespace around the text written back into the buffer.
					fullFilePath = fullPath.ToString().Trim();
				}
				else
				{
					// When nothing matches, the message names the expanded path and fullFilePath
					// stays null.
					result = new FailedResult(
						string.Format(
							"There is no matching file for the \"{0}\"  - please check the path and that the file exists",
							filePath),
						new object[0]);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
				result = new FailedResult(e);
			}

			return result;
		}

		/// <summary>
		/// Converts through LongHelper directly; like GetShortFilePath, it does not go through the
		/// shared implementation.
		/// </summary>
		public static string GetLongFilePath(
			string shortFilePath)
		{
			return LongHelper.ToLongPathName(shortFilePath);
		}

		public static string GetShortFilePath(
			string longFilePath)
		{
			return LongHelper.ToShortPathName(longFilePath);
		}


		/// <summary>
		/// Created by the static initializer and used by every forwarding member; through
		/// Singleton&lt;&gt;.Instance it is the same object that LongFileOperations picks on a Unix
		/// platform.
		/// </summary>
		private static readonly IFileOperations _RealFileOperations = Singleton<FileOperationsWindows>.Instance;
	} // class
} // namespace
