using System.Windows.Forms;

namespace ELROVAN.AutomationManager.DataAccess.UI
{
    /// <summary>
    /// Form that enables and disables its commands in <see cref="SetCommandsInternal"/>.
    /// Lock and UnLock are counted: while any Lock is open, SetCommandsInternal gets Lock.
    /// </summary>
    public class SetCommandsForm : Form, ISetCommands
    {
        private int _lockCount;

        public bool AreCommandsLocked
        {
            get { return _lockCount > 0; }
        }

        public void SetCommands(SetCommandsActions action, bool calledFromFormManager = false)
        {
            if (action == SetCommandsActions.Lock)
                _lockCount++;
            else if (action == SetCommandsActions.UnLock && _lockCount > 0)
                _lockCount--;

            SetCommandsInternal(AreCommandsLocked ? SetCommandsActions.Lock : action);
        }

        /// <summary>Override to enable or disable the form's controls for <paramref name="action"/>.</summary>
        protected virtual void SetCommandsInternal(SetCommandsActions action)
        {
        }
    }
}
