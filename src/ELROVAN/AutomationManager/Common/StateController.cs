/*
 * Holds a controller's lifecycle state and a stop signal that workers poll or wait on, while
 * StateEventArgs carries a state to subscribers of the state-change event.
 */
using System;
using System.Threading;

namespace ELROVAN.AutomationManager.Common
{
  [Serializable]
  public class StateEventArgs : EventArgs
  {
    public StateController.ControllerState State { get; private set; }

    public StateEventArgs(StateController.ControllerState state)
    {
      State = state;
    }
  }

  public class StateController
  {
    public enum ControllerState
    {
      Stopped,
      Starting,
      Started,
      Stopping
    }

    private readonly object _stateLock = new object();
    private readonly ManualResetEventSlim _stopping = new ManualResetEventSlim(false);
    private ControllerState _state;
    private EventHandler<StateEventArgs> _stateChanged;

    private void OnStateChanged(StateEventArgs e)
    {
      // Copying the delegate first keeps an unsubscribe on another thread from nulling it between
      // the check and the call.
      var tmp = _stateChanged;
      tmp?.Invoke(this, e);
    }

    public ControllerState State
    {
      get { return _state; }
    }

    public bool IsStopping()
    {
      return IsStopping(0);
    }

    /// <summary>
    /// Returns true as soon as the stop signal is set, blocking for up to the timeout; a timeout of
    /// zero only polls.
    /// </summary>
    public bool IsStopping(int millisecondsTimeout)
    {
      return _stopping.Wait(millisecondsTimeout);
    }
  }
}
