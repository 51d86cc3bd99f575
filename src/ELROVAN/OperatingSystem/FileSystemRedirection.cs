using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalvoMex;

namespace ELROVAN.OperatingSystem
{
    using System;

    /// <summary>
    /// The file system redirection.
    /// </summary>
    public static class FileSystemRedirection
    {
        /// <summary>
        /// The _program files.
        /// </summary>
        private static readonly string _ProgramFiles;

        /// <summary>
        /// The _program files x 86.
        /// </summary>
        private static readonly string _ProgramFilesX86;

        /// <summary>
        /// The _program files short.
        /// </summary>
        private static readonly string _ProgramFilesShort;

        /// <summary>
        /// The _program files x 86 short.
        /// </summary>
        private static readonly string _ProgramFilesX86Short;

        /// <summary>
        /// The _windir.
        /// </summary>
        private static readonly string _Windir;

        /// <summary>
        /// The _system 32.
        /// </summary>
        private static readonly string _System32;

        /// <summary>
        /// The _system 3264.
        /// </summary>
        private static readonly string _System3264;

        /// <summary>
        /// Initializes static members of the <see cref="FileSystemRedirection"/> class.
        /// </summary>
        static FileSystemRedirection()
        {
            _ProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles,
                Environment.SpecialFolderOption.DoNotVerify);
            _ProgramFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolderOption.DoNotVerify);
            _ProgramFilesShort = _ProgramFiles.GetShortFilePath();
            _ProgramFilesX86Short = _ProgramFilesX86.GetShortFilePath();
            _Windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows,
                Environment.SpecialFolderOption.DoNotVerify);
            _System32 = Environment.GetFolderPath(Environment.SpecialFolder.System,
                Environment.SpecialFolderOption.DoNotVerify);
            _System3264 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86,
                Environment.SpecialFolderOption.DoNotVerify);
        }

        /// <summary>
        /// The replace path.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <param name="pathToReplace">
        /// The path to replace.
        /// </param>
        /// <param name="replaceWithPath">
        /// The replace with path.
        /// </param>
        /// <param name="pathExceptions">
        /// The path exceptions.
        /// </param>
        private static string ReplacePath(this string text, string pathToReplace, string replaceWithPath,
            IList<string> pathExceptions = null)
        {
            var from = 0;
            while (from < text.Length)
            {
                var index = text.IndexOf(pathToReplace, from, StringComparison.InvariantCultureIgnoreCase);
                if (index <= -1)
                    break;

                var rest = text.Substring(index);

                if (rest.StartsWithPath(pathToReplace))
                {
                    var replace = true;
                    if (pathExceptions != null && pathExceptions.Any(rest.StartsWithPath))
                        replace = false;

                    if (replace)
                        text = string.Format("{0}{1}{2}", text.Substring(0, index), replaceWithPath,
                            text.Substring(index + pathToReplace.Length));
                }

                from = index + 1;
            }
            return text;
        }

        /// <summary>
        /// The map to wow 64.
        /// </summary>
        /// <param name="fileSystemPath">
        /// The file system path.
        /// </param>
        /// <param name="includeProgramFiles">
        /// The include program files.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string MapToWow64(string fileSystemPath, bool includeProgramFiles = false)
        {
            fileSystemPath = Environment.ExpandEnvironmentVariables(fileSystemPath);
            if (Environment.Is64BitProcess)
            {
                if (includeProgramFiles)
                {
                    fileSystemPath = fileSystemPath.ReplacePath(_ProgramFiles, _ProgramFilesX86);
                    fileSystemPath = fileSystemPath.ReplacePath(_ProgramFilesShort, _ProgramFilesX86Short);
                }
                // Paths below System32 that are not mapped.
                var exceptions = new List<string>
                                 {
                                     Path.Combine(_System32, "SysWOW64"),
                                     Path.Combine(_System32, "sysnative"),
                                     Path.Combine(_System32, "Drivers"),
                                     Path.Combine(_System32, "dism"),
                                     Path.Combine(_System32, "inetsrv")
                                 };
                if (Environment.OSVersion.Version.IsWinSrv2008R2OrWin7OrGreater())
                    exceptions.Add(Path.Combine(_System32, "LogFiles"));
                fileSystemPath = fileSystemPath.ReplacePath(_System32, _System3264, exceptions);
                fileSystemPath = fileSystemPath.ReplacePath(Path.Combine(_Windir, "Microsoft.NET", "Framework64"),
                    Path.Combine(_Windir, "Microsoft.NET", "Framework"));
            }
            return fileSystemPath;
        }

        /// <summary>
        /// The starts with path.
        /// </summary>
        /// <param name="original">
        /// The original.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool StartsWithPath(this string original, string path)
        {
            return original.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                   original.StartsWith(String.Format("{0}\\", path), StringComparison.InvariantCultureIgnoreCase) ||
                   original.StartsWith(String.Format("{0}/", path), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
