using System;
using System.ComponentModel;

namespace GalvoMex
{
    /// <summary>
    ///     Defines operations against <see cref="EventHandler{TEventArgs}" />
    /// </summary>
    public static class EventOperations
    {
        /// <summary>
        ///     Removes the callers from specified attached event handler
        /// </summary>
        /// <typeparam name="T">Type of event argument</typeparam>
        /// <param name="handler">Event handler that is to be accessed</param>
        public static void RemoveCallers<T>(ref EventHandler<T> handler) where T : EventArgs
        {
            // Should not throw
            if (handler == null)
            {
                return;
            }

            // Remove safely
            try
            {
                var _InvocationList = handler.GetInvocationList();

                EventHandler<T> _CurrentHandler = null;

                for (var _CurrentIndex = 0;
                    _CurrentIndex < _InvocationList.Length;
                    ++_CurrentIndex)
                {
                    _CurrentHandler = _InvocationList[_CurrentIndex] as EventHandler<T>;

                    if (_CurrentHandler != null)
                    {
                        handler -= _CurrentHandler;
                    }
                }
            }
                // Should not throw
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///     Raises the event for each subscriber, on the subscriber's own thread when it is an
        ///     <see cref="ISynchronizeInvoke" /> (e.g. a control) that requires it. A failing subscriber does not stop the others.
        /// </summary>
        /// <typeparam name="T">Type of event argument</typeparam>
        public static void InvokeOnCallerThread<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            foreach (EventHandler<T> _Subscriber in handler.GetInvocationList())
            {
                try
                {
                    var _Synchronizer = _Subscriber.Target as ISynchronizeInvoke;
                    if (_Synchronizer != null && _Synchronizer.InvokeRequired)
                    {
                        _Synchronizer.Invoke(_Subscriber, new[] { sender, args });
                    }
                    else
                    {
                        _Subscriber(sender, args);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }
    }
}
