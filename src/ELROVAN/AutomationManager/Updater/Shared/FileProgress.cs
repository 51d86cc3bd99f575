/*
 * Carries one file's transfer state to progress callbacks: its identity, percent done, bytes so
 * far, speed and a checksum field.
 */
using System;

namespace ELROVAN.AutomationManager.Updater.Shared
{
	public class FileProgress : EventArgs
	{
		public Guid FileID
		{
			get;
			set;
		}

		public string FileName
		{
			get;
			set;
		}

		public int Progress
		{
			get;
			set;
		}

		public long Size
		{
			get;
			set;
		}

		public uint CRC32
		{
			get;
			set;
		}

		public double SpeedBps
		{
			get;
			set;
		}
	}
}
