namespace ELROVAN.OperatingSystem.DriveManagement
{
	public partial class VirtualDriveList
	{
		/// <summary>
		/// Adds a drive; a drive already in the list with the same drive letter is replaced.
		/// </summary>
		public void Add(VirtualDrive item)
		{
			if (item == null)
				return;

			VirtualDrive existing;
			if (_driveDictionary.TryGetValue(item.DriveLetter, out existing))
				_driveList.Remove(existing);

			_driveDictionary[item.DriveLetter] = item;
			_driveList.Add(item);
		}
	}
}
