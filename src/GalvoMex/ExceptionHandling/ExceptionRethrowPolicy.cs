namespace GalvoMex.ExceptionHandling
{
    /// <summary>
    /// What <see cref="ExceptionHandler.HandleException(System.Exception)"/> does with an exception after the sinks have processed it.
    /// </summary>
    public enum ExceptionRethrowPolicy
    {
        /// <summary>The exception is swallowed (default).</summary>
        Swallows,

        /// <summary>The exception is thrown again, wrapped in a <see cref="RethrownException"/>.</summary>
        Spitz
    }
}
