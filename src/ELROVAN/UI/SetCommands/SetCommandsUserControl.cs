using System.Windows.Forms;

namespace ELROVAN.UI.SetCommands
{
    public enum SetCommandsActions
    {
        /// <summary>Bring the controls up to date with the current state.</summary>
        Update,
        /// <summary>Disable the commands while work runs; each Lock needs an UnLock.</summary>
        Lock,
        UnLock,
        /// <summary>Disable all input controls (e.g. while they are being filled).</summary>
        RemoveControls,
        /// <summary>Disable the page's input.</summary>
        Disable
    }

    /// <summary>
    /// User control that enables and disables its controls in <see cref="SetCommandsInternal"/>.
    /// </summary>
    public class SetCommandsUserControl : UserControl
    {
        private int _lockCount;

        public bool AreCommandsLocked
        {
            get { return _lockCount > 0; }
        }

        /// <summary>
        /// Counts Lock/UnLock and lets <see cref="SetCommandsInternal"/> set the controls; while locked it gets Lock.
        /// </summary>
        public void SetCommands(SetCommandsActions action)
        {
            if (action == SetCommandsActions.Lock)
                _lockCount++;
            else if (action == SetCommandsActions.UnLock && _lockCount > 0)
                _lockCount--;

            SetCommandsInternal(AreCommandsLocked ? SetCommandsActions.Lock : action);
        }

        /// <summary>Override to enable or disable the controls for <paramref name="action"/>.</summary>
        protected virtual void SetCommandsInternal(SetCommandsActions action)
        {
        }
    }
}
