namespace ELROVAN.OperatingSystem.USBSupport
{
    /// <summary>
    /// Handles a drive arrival or removal reported by <see cref="USBDriveDetector"/>.
    /// </summary>
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
}
