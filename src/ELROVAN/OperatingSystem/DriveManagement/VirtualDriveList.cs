/*
 * Holds virtual drives twice: a dictionary keyed by drive letter for lookups and counting, and a
 * dependency list that drives enumeration. Removal deletes a drive from both, and enumeration
 * yields drives in topologically sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalvoMex;
using GalvoMex.Collections;

namespace ELROVAN.OperatingSystem.DriveManagement
{
	public partial class VirtualDriveList: IEnumerable<VirtualDrive>
	{
		private readonly Dictionary<char, VirtualDrive> _driveDictionary = new Dictionary<char, VirtualDrive>();
		private readonly List<Core.Collections.IDependency<char>> _driveList = new List<Core.Collections.IDependency<char>>();

		public VirtualDriveList()
		{
		}

		public VirtualDriveList(IEnumerable<VirtualDrive> drives)
		{
			if (drives == null)
				throw new ArgumentNullException(nameof(drives));

			drives.ForEach(Add);
		}

		public bool ContainsDrive(char driveLetter)
		{
			return _driveDictionary.ContainsKey(driveLetter);
		}

		public bool TryGetDrive(char driveLetter, out VirtualDrive virtualDrive)
		{
			return _driveDictionary.TryGetValue(driveLetter, out virtualDrive);
		}

		public int Count => _driveDictionary.Keys.Count;

		public VirtualDrive this[char driveLetter] => _driveDictionary[driveLetter];

		internal void Remove(VirtualDrive item)
		{
			if (item == null)
				return;

			// Matches on ID plus a case-insensitive target path; SingleOrDefault throws if more
			// than one entry matches.
			var virtualDrive = _driveList.OfType<VirtualDrive>().SingleOrDefault(i => i.ID == item.ID && string.Equals(i.TargetPath, item.TargetPath, StringComparison.InvariantCultureIgnoreCase));
			if (virtualDrive == null)
				return;

			_driveList.Remove(virtualDrive);
			// Uses the matched entry's letter, so both collections drop the same drive.
			_driveDictionary.Remove(virtualDrive.DriveLetter);
		}

		public IEnumerator<VirtualDrive> GetEnumerator()
		{
			// Order follows the topological sort of the dependency list, not insertion or letter
			// order.
			return _driveList.SortTopologically(false, false).Cast<VirtualDrive>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
