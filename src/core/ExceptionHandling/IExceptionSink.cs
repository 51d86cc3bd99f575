namespace GalvoMex.ExceptionHandling
{
    using System;

    /// <summary>
    /// Provides the base implementation for anything that can
    /// asynchronously choose to handle an exception thrown from an <see cref="ExceptionHandler"/>
    /// or provide logging and diagnostics facilities. Instances of this 
    /// class may log exceptions to disk, display error dialogs and messages, 
    /// or send e-mail notifications.
    /// </summary>
    public abstract class ExceptionSink
    {
        /// <summary>
        /// When implemented by derived classes, logs the supplied exception in the manner designated
        /// by the implementing class. This method is asynchronous.
        /// </summary>
        public abstract void LogException(Exception exception, string message, string source);

        /// <summary>
        /// When implemented by derived classes, logs a plain message supplied by the program rather then
        /// a concrete exception. This method is asynchronous.
        /// </summary>
        public abstract void LogException(string message, string source);
    }
}
