using System;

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
        public static void RemoveCallers<T>(EventHandler<T> handler) where T : EventArgs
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
    }
}
