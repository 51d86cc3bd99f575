using System;

namespace GalvoMex.ExceptionHandling
{
    /// <summary>
    /// Thrown by the ExceptionHandler under <see cref="ExceptionRethrowPolicy.Spitz"/>; wraps the handled exception.
    /// </summary>
    [Serializable]
    public class RethrownException : Exception
    {
        public RethrownException(Exception innerException)
            : base(innerException == null ? "Rethrown exception." : innerException.Message, innerException)
        {
        }
    }
}
