/*
 * Snapshot skip choices; Shutdown_Provisioning (3) equals Shutdown | Provisioning.
 */
namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public enum SnapshotSkip
    {
        None = 0,
        Shutdown = 1,
        Provisioning = 2,
        Shutdown_Provisioning = 3
    }
}
