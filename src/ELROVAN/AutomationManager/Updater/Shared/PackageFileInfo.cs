/*
 * Describes files in an update package and in an update, each with a checksum string, a component
 * file type and a per-file progress callback. PackageFileInfo can also compute a file's CRC-32
 * from its contents.
 */
using GalvoMex.Security;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    public class PackageFileInfo
    {
        public FileInfo Info { get; set; }
        public string DestinationPath { get; set; }
        /// <summary>
        /// Held as a string, while CalculateCRC returns a uint, so callers convert between the two
        /// forms.
        /// </summary>
        public string CRC { get; set; }
        public string Version { get; set; }
        public long Length { get; set; }
        public ComponentFileType Type { get; set; }
        public string TimeStamp { get; set; }
        public FileProgressCallback ProgressCallback { get; set; }

        public override string ToString()
        {
            return Info.Name;
        }
        
        /// <summary>
        /// Hashes the whole file through a read-only stream and returns the hasher's CRCValue.
        /// File.Open throws on a missing file, and nothing here catches it.
        /// </summary>
        public static uint CalculateCRC(FileInfo file)
        {
            uint checkSum = 0;
            using (FileStream fs = File.Open(file.FullName, FileMode.Open, FileAccess.Read))
            {
                CRC32 crcGenerator = new CRC32();
                crcGenerator.ComputeHash(fs);
                checkSum = crcGenerator.CRCValue;
                fs.Close();
            }
            return checkSum;
        }
    }

    public class UpdateFileInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string CRC { get; set; }
        public ComponentFileType Type { get; set; }
        public FileProgressCallback ProgressCallback { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
