/*
 * Lets a form update, lock or unlock its commands; AreCommandsLocked reports whether they are
 * locked.
 */
namespace ELROVAN.AutomationManager.DataAccess.UI
{
    public enum SetCommandsActions
    {
        Update,
        Lock,
        UnLock
    }

    interface ISetCommands
    {
        void SetCommands(SetCommandsActions action, bool calledFromFormManager = false);
        bool AreCommandsLocked { get; }
    }
}
