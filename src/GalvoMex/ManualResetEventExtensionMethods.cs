/*
 * Adds a TrySet extension for any EventWaitHandle, including ManualResetEvent, which signals the
 * handle without letting an exception from Set escape. A null handle or a failed Set leaves the
 * result false.
 */
using System;
using System.Threading;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="ManualResetEvent"/>-based extension methods.
    /// </summary>
    public static class ManualResetEventExtensionMethods
    {
        public static bool TrySet(this EventWaitHandle eventWaitHandle, bool handle = false)
        {
            var result = false;

            if (eventWaitHandle != null)
            {
                try
                {
                    result = eventWaitHandle.Set();
                }
                catch (Exception ex)
                {
                    // When handle is true, the exception is dropped without calling
                    // ExceptionHandler; either way result keeps its initial false.
                    if (!handle)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }
            }

            return result;
        }
    }
}
