/*
 * Serializable description of a stored file with its id, name, CRC-32, timestamp, size and
 * attributes.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public class FileEntity : IEntity
    {
        public Guid FileID { get; set; }
        public string FileName { get; set; }
        public uint CRC32 { get; set; }
        public string CRC32Hex
        {
            // Formats the checksum as eight upper-case hex digits with leading zeros; for example,
            // 255 gives 000000FF.
            get { return CRC32.ToString("X8"); }
        }
        public DateTime DateTime { get; set; }
        public long FileSize { get; set; }
        public int Attributes { get; set; }

        public override string ToString()
        {
            // For a file a.dll with CRC 255 and size 1024 this gives File: a.dll, CRC 000000FF,
            // Size 1024.
            return string.Format("File: {0}, CRC {1}, Size {2}", FileName, CRC32Hex, FileSize);
        }
    }
}
