using System;

namespace GalvoMex
{
    /// <summary>
    /// A static class for performing IDisposable extension methods.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Attempts to execute an action.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="action"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static bool Try(this object instance, Action action, bool handle = false)
        {
            var result = false;

            try
            {
                action.Invoke();
                result = true;
            }
            catch (Exception ex)
            {
                if (!handle)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Attempts to Dispose the specified instance.
        /// </summary>
        /// <param name="instance">An instance of IDisposable to Dispose.</param>
        /// <param name="handle">Flag indicating Exception handle or not.</param>
        /// <returns></returns>
        public static bool TryDispose(this IDisposable instance, bool handle = false)
        {
            var result = false;

            if (instance != null)
            {
                try
                {
                    instance.Dispose();
                    result = true;
                }
                catch (Exception ex)
                {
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
