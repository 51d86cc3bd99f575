/*
 * Describes a file or directory by a full path fixed at construction, and reads its attributes and
 * three timestamps anew on every property access. On Unix each getter and setter calls
 * System.IO.File or Directory. On Windows the values come from one find-data record per access
 * through LongHelper, and times are written with LongHelper.SetFileTime. The local-time properties
 * convert to and from the UTC ones.
 */
using System;
using System.IO;

namespace GalvoMex.IO
{
    /// <summary>
    /// Base of <see cref="LongFileInfo"/> and <see cref="LongDirectoryInfo"/>: attributes and times of a file or
    /// directory, read through the long-path API on Windows and System.IO on Unix. Values are read on every access.
    /// </summary>
    public abstract class LongFileSystemInfo
    {
        /// <summary>
        /// Used only by the Unix time setters, to choose between the Directory and File methods.
        /// </summary>
        private readonly bool _isDirectory;

        /// <summary>
        /// Throws for null before resolving; FullName is computed once here and stays fixed for the
        /// object's lifetime.
        /// </summary>
        protected LongFileSystemInfo(string path, bool isDirectory)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            _isDirectory = isDirectory;
            FullName = LongPath.GetFullPath(path);
        }

        public string FullName { get; }

        /// <summary>
        /// Gets or sets the attributes; 0 when the path does not exist.
        /// </summary>
        public FileAttributes Attributes
        {
            // On Unix the existence check comes first, because File.GetAttributes throws for a
            // missing path. On Windows an empty cFileName marks the path as missing.
            get
            {
                if (LongPath.IsUnix)
                {
                    return File.Exists(FullName) || Directory.Exists(FullName) ? File.GetAttributes(FullName) : 0;
                }

                var findData = LongHelper.GetFileInformation(FullName);
                return string.IsNullOrEmpty(findData.cFileName) ? 0 : (FileAttributes)findData.dwFileAttributes;
            }

            // Unlike the getter, the setter makes no existence check before the write.
            set
            {
                if (LongPath.IsUnix)
                {
                    File.SetAttributes(FullName, value);
                }
                else
                {
                    LongHelper.SetFileAttributes(FullName, (uint)value);
                }
            }
        }

        public DateTime CreationTimeUtc
        {
            get { return GetTimeUtc(0); }
            set { SetTimeUtc(0, value); }
        }

        public DateTime LastAccessTimeUtc
        {
            get { return GetTimeUtc(1); }
            set { SetTimeUtc(1, value); }
        }

        public DateTime LastWriteTimeUtc
        {
            get { return GetTimeUtc(2); }
            set { SetTimeUtc(2, value); }
        }

        /// <summary>
        /// The local properties round-trip through the UTC ones. ToUniversalTime treats an
        /// Unspecified Kind as local, so setting 09:00 Unspecified in a zone at UTC+2 stores 07:00
        /// UTC.
        /// </summary>
        public DateTime CreationTime
        {
            get { return CreationTimeUtc.ToLocalTime(); }
            set { CreationTimeUtc = value.ToUniversalTime(); }
        }

        public DateTime LastAccessTime
        {
            get { return LastAccessTimeUtc.ToLocalTime(); }
            set { LastAccessTimeUtc = value.ToUniversalTime(); }
        }

        public DateTime LastWriteTime
        {
            get { return LastWriteTimeUtc.ToLocalTime(); }
            set { LastWriteTimeUtc = value.ToUniversalTime(); }
        }

        /// <summary>
        /// Reads the find data of the path (Windows only).
        /// </summary>
        internal Interop.WIN32_FIND_DATAW GetFindData()
        {
            // Queries the file system on each call; nothing is cached on the object.
            return LongHelper.GetFileInformation(FullName);
        }

        // which: 0 = creation, 1 = last access, 2 = last write.
        private DateTime GetTimeUtc(int which)
        {
            if (LongPath.IsUnix)
            {
                switch (which)
                {
                    case 0: return File.GetCreationTimeUtc(FullName);
                    case 1: return File.GetLastAccessTimeUtc(FullName);
                    // Any value other than 0 or 1 falls to the last-write branch.
                    default: return File.GetLastWriteTimeUtc(FullName);
                }
            }

            // One find-data read supplies all three FILETIME fields; only the selected one is
            // converted.
            var findData = GetFindData();
            switch (which)
            {
                case 0: return LongHelper.ConvertFileTimeToDateTime(findData.ftCreationTime);
                case 1: return LongHelper.ConvertFileTimeToDateTime(findData.ftLastAccessTime);
                default: return LongHelper.ConvertFileTimeToDateTime(findData.ftLastWriteTime);
            }
        }

        /// <summary>
        /// On Unix a single time is written through Directory or File, as _isDirectory decides. On
        /// Windows all three slots go to one SetFileTime call.
        /// </summary>
        private void SetTimeUtc(int which, DateTime timeUtc)
        {
            if (LongPath.IsUnix)
            {
                switch (which)
                {
                    case 0:
                        if (_isDirectory) Directory.SetCreationTimeUtc(FullName, timeUtc); else File.SetCreationTimeUtc(FullName, timeUtc);
                        break;
                    case 1:
                        if (_isDirectory) Directory.SetLastAccessTimeUtc(FullName, timeUtc); else File.SetLastAccessTimeUtc(FullName, timeUtc);
                        break;
                    default:
                        if (_isDirectory) Directory.SetLastWriteTimeUtc(FullName, timeUtc); else File.SetLastWriteTimeUtc(FullName, timeUtc);
                        break;
                }

                // Returning here keeps the Windows SetFileTime call from running after a Unix
                // write.
                return;
            }

            // DateTime.MinValue leaves the other times unchanged.
            LongHelper.SetFileTime(
                FullName,
                which == 0 ? timeUtc : DateTime.MinValue,
                which == 1 ? timeUtc : DateTime.MinValue,
                which == 2 ? timeUtc : DateTime.MinValue);
        }
    }

    /// <summary>
    /// File information for paths of any length.
    /// </summary>
    public class LongFileInfo : LongFileSystemInfo
    {
        /// <summary>
        /// Marks the object as a file, which sends the Unix time setters to the File methods.
        /// </summary>
        public LongFileInfo(string path)
            : base(path, false)
        {
        }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        public long Length
        {
            get
            {
                if (LongPath.IsUnix)
                {
                    // FileInfo.Length throws FileNotFoundException for a missing file, matching
                    // the Windows branch below.
                    return new FileInfo(FullName).Length;
                }

                var findData = GetFindData();
                // An empty cFileName means the path was not found; the message fills
                // PathResources.FileNotFound with the full path.
                if (string.IsNullOrEmpty(findData.cFileName))
                {
                    throw new FileNotFoundException(string.Format(PathResources.FileNotFound, FullName), FullName);
                }

                // The find data carries the size as two 32-bit halves, which this helper joins
                // into one 64-bit count.
                return LongHelper.ConvertToLongFromHighLow(findData.nFileSizeHigh, findData.nFileSizeLow);
            }
        }
    }

    /// <summary>
    /// Directory information for paths of any length.
    /// </summary>
    public class LongDirectoryInfo : LongFileSystemInfo
    {
        /// <summary>
        /// Marks the object as a directory, so the Unix time setters use the Directory methods.
        /// </summary>
        public LongDirectoryInfo(string path)
            : base(path, true)
        {
        }
    }
}
