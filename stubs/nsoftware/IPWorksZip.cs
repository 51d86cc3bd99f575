// Stand-in for the commercial nsoftware IPWorks Zip component (no package registry serves it).
// It offers only the members this project calls and hands the work to SharpZipLib:
// reading (also from a stream, with or without password), extracting by name or wildcard,
// and writing archives (PKZip traditional encryption by default, or AES).
// RuntimeLicense is kept as a plain property; it is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

namespace nsoftware.IPWorksZip
{
    /// <summary>
    /// Wraps SharpZipLib's ZipFile and ZipOutputStream. The archive is opened on first use from the
    /// stream given to SetArchiveInputStream, copied to memory first if it cannot seek, or else
    /// from ArchiveFile. It stays open for later Scan and Extract calls until Reset, Dispose or a
    /// new input stream closes it. Extract matches entry names case-insensitively against a '*' and
    /// '?' pattern, drops those matching any ExcludedFiles pattern, and reports cumulative bytes
    /// and percent after each file. Compress sets an AES key size only when a password is set and
    /// the algorithm is not PKZip. Open failures, and I/O or zip errors while extracting or
    /// writing, become IPWorksZipException with codes 100 to 102.
    /// </summary>
    public enum ZipEncryptionAlgorithms
    {
        PKZip = 0,
        AES128 = 1,
        AES192 = 2,
        AES256 = 3
    }

    public class ZIPFile
    {
        public ZIPFile()
        {
        }

        public ZIPFile(string compressedName, string decompressedName)
        {
            CompressedName = compressedName;
            DecompressedName = decompressedName;
        }

        /// <summary>Name of the entry inside the archive.</summary>
        public string CompressedName { get; set; }

        /// <summary>Path of the file on disk.</summary>
        public string DecompressedName { get; set; }

        public long CompressedSize { get; set; }

        public long DecompressedSize { get; set; }
    }

    public class ZipProgressEventArgs : EventArgs
    {
        public ZipProgressEventArgs(string filename, long bytesProcessed, int percentProcessed)
        {
            Filename = filename;
            BytesProcessed = bytesProcessed;
            PercentProcessed = percentProcessed;
        }

        public string Filename { get; private set; }

        public long BytesProcessed { get; private set; }

        public int PercentProcessed { get; private set; }
    }

    public class IPWorksZipException : Exception
    {
        public IPWorksZipException(int code, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    public class Zip : IDisposable
    {
        private const int ERROR_ARCHIVE = 100;
        private const int ERROR_EXTRACT = 101;
        private const int ERROR_COMPRESS = 102;

        private Stream _archiveInputStream;
        private ZipFile _zipFile;

        public delegate void OnProgressHandler(object sender, ZipProgressEventArgs e);

        public event OnProgressHandler OnProgress;

        public Zip()
        {
            Files = new List<ZIPFile>();
            OverwriteFiles = true;
        }

        public string RuntimeLicense { get; set; }

        public string Password { get; set; }

        public string ArchiveFile { get; set; }

        public string ExtractToPath { get; set; }

        /// <summary>Patterns of entries that Extract skips, separated by '|'.</summary>
        public string ExcludedFiles { get; set; }

        public bool RecurseSubdirectories { get; set; }

        public bool OverwriteFiles { get; set; }

        public ZipEncryptionAlgorithms EncryptionAlgorithm { get; set; }

        public List<ZIPFile> Files { get; private set; }

        public void SetArchiveInputStream(Stream archiveStream)
        {
            CloseArchive();
            _archiveInputStream = archiveStream;
        }

        /// <summary>Reads the entry list of the archive into <see cref="Files"/>.</summary>
        public void Scan()
        {
            ZipFile zipFile = OpenArchive();
            Files.Clear();
            foreach (ZipEntry entry in zipFile)
            {
                if (entry.IsFile)
                {
                    Files.Add(new ZIPFile(entry.Name, ExtractToPath == null ? null : Path.Combine(ExtractToPath, entry.Name))
                    {
                        CompressedSize = entry.CompressedSize,
                        DecompressedSize = entry.Size
                    });
                }
            }
        }

        /// <summary>Extracts the entries matching <paramref name="filenames"/> (a name or a wildcard) below <see cref="ExtractToPath"/>.</summary>
        public void Extract(string filenames)
        {
            ZipFile zipFile = OpenArchive();
            Regex include = WildcardToRegex(filenames);
            List<Regex> excluded = (ExcludedFiles ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => WildcardToRegex(p.Trim())).ToList();
            List<ZipEntry> entries = zipFile.Cast<ZipEntry>().Where(e => e.IsFile && include.IsMatch(e.Name) && !excluded.Any(x => x.IsMatch(e.Name))).ToList();
            long total = entries.Sum(e => e.Size);
            long done = 0;
            try
            {
                foreach (ZipEntry entry in entries)
                {
                    string target = Path.Combine(ExtractToPath ?? string.Empty, entry.Name.Replace('/', Path.DirectorySeparatorChar));
                    if (File.Exists(target) && !OverwriteFiles)
                        continue;
                    string folder = Path.GetDirectoryName(target);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    using (Stream input = zipFile.GetInputStream(entry))
                    using (FileStream output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }
                    done += entry.Size;
                    FireProgress(entry.Name, done, total);
                }
            }
            catch (IOException ex)
            {
                throw new IPWorksZipException(ERROR_EXTRACT, ex.Message, ex);
            }
            catch (ZipException ex)
            {
                throw new IPWorksZipException(ERROR_EXTRACT, ex.Message, ex);
            }
        }

        /// <summary>Writes <see cref="Files"/> into <see cref="ArchiveFile"/>.</summary>
        public void Compress()
        {
            if (string.IsNullOrEmpty(ArchiveFile))
                throw new IPWorksZipException(ERROR_COMPRESS, "No archive file specified.");
            long total = Files.Sum(f => new FileInfo(f.DecompressedName).Length);
            long done = 0;
            try
            {
                using (ZipOutputStream output = new ZipOutputStream(File.Create(ArchiveFile)))
                {
                    output.SetLevel(6);
                    if (!string.IsNullOrEmpty(Password))
                        output.Password = Password;
                    foreach (ZIPFile file in Files)
                    {
                        FileInfo info = new FileInfo(file.DecompressedName);
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.CompressedName)) { DateTime = info.LastWriteTime, Size = info.Length };
                        if (!string.IsNullOrEmpty(Password) && EncryptionAlgorithm != ZipEncryptionAlgorithms.PKZip)
                            entry.AESKeySize = EncryptionAlgorithm == ZipEncryptionAlgorithms.AES128 ? 128 : EncryptionAlgorithm == ZipEncryptionAlgorithms.AES192 ? 192 : 256;
                        output.PutNextEntry(entry);
                        using (FileStream input = info.OpenRead())
                        {
                            input.CopyTo(output);
                        }
                        output.CloseEntry();
                        done += info.Length;
                        FireProgress(file.CompressedName, done, total);
                    }
                    output.Finish();
                }
            }
            catch (IOException ex)
            {
                throw new IPWorksZipException(ERROR_COMPRESS, ex.Message, ex);
            }
            catch (ZipException ex)
            {
                throw new IPWorksZipException(ERROR_COMPRESS, ex.Message, ex);
            }
        }

        /// <summary>Closes the archive and clears all settings.</summary>
        public void Reset()
        {
            CloseArchive();
            _archiveInputStream = null;
            Files.Clear();
            ArchiveFile = null;
            ExtractToPath = null;
            ExcludedFiles = null;
            Password = null;
            RecurseSubdirectories = false;
            OverwriteFiles = true;
            EncryptionAlgorithm = ZipEncryptionAlgorithms.PKZip;
        }

        public void Dispose()
        {
            CloseArchive();
        }

        private ZipFile OpenArchive()
        {
            if (_zipFile != null)
                return _zipFile;
            try
            {
                if (_archiveInputStream != null)
                {
                    Stream stream = _archiveInputStream;
                    if (!stream.CanSeek)
                    {
                        MemoryStream copy = new MemoryStream();
                        stream.CopyTo(copy);
                        stream = copy;
                    }
                    stream.Position = 0;
                    _zipFile = new ZipFile(stream, true);
                }
                else if (!string.IsNullOrEmpty(ArchiveFile))
                {
                    _zipFile = new ZipFile(ArchiveFile);
                }
                else
                {
                    throw new IPWorksZipException(ERROR_ARCHIVE, "No archive specified.");
                }
            }
            catch (IPWorksZipException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new IPWorksZipException(ERROR_ARCHIVE, ex.Message, ex);
            }
            if (!string.IsNullOrEmpty(Password))
                _zipFile.Password = Password;
            return _zipFile;
        }

        private void CloseArchive()
        {
            if (_zipFile != null)
            {
                _zipFile.Close();
                _zipFile = null;
            }
        }

        private void FireProgress(string name, long done, long total)
        {
            OnProgressHandler handler = OnProgress;
            if (handler != null)
                handler(this, new ZipProgressEventArgs(name, done, total > 0 ? (int)(done * 100 / total) : 100));
        }

        private static Regex WildcardToRegex(string pattern)
        {
            return new Regex("^" + Regex.Escape(pattern ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }
    }
}
