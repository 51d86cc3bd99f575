/*
 * What to do when a snapshot is used; DoNothing is zero.
 */
namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{

    public enum SnapshotUsedAction
    {
        DoNothing = 0,
        ReapplyLcp = 1,
        Disabled = 2
    }
}
