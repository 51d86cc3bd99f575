using System;
using System.Linq;

namespace ELROVAN.AutomationManager.Common.ProgressReporting
{
    public class FileProgress : EventArgs
    {
        /// <summary>
        /// The File ID the progress report is from
        /// </summary>
        public Guid FileID { get; set; }
        /// <summary>
        /// The progess in percentage
        /// </summary>
        public int Progress { get; set; }
        /// <summary>
        /// The File size
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// The File CRC32
        /// </summary>
        public uint CRC32 { get; set; }
        /// <summary>
        /// The speed in byte/s
        /// </summary>
        public double SpeedBps { get; set; }
    }
}
