namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using global::GalvoMex.ExceptionHandling;
    using global::GalvoMex.Diagnostics;
    using Microsoft.Win32;

    /// <summary>
    /// <para>A container for  methods that silently catch and handle exceptions in 
    /// a way that does not interrupt program flow.
    /// Exceptions are always logged using ELROVANDiagnostics and may be passed on to the
    /// registered exception sinks.</para>
    /// </summary>
    public static class ExceptionHandler
    {
        // A flag which is set to false when sinks are globally disabled. When this
        // occurs the sinks are skipped and calls to Exception will only be passed to
        // ELROVANDiagnostics.TraceWithException.
        private static bool _SinksEnabled = true;

        // An object used to ensure thread safety when modifying the _ExceptionSinks list
        private static readonly Object _LockMe = new object();

        // The complete list of registered exception sinks
        private static readonly List<ExceptionSink> _ExceptionSinks;

        // A semaphore used to ensure thread safety when globally enabling or disabling sinks.
        private static readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

        // Backing for Source property
        private static string _Source;

        static ExceptionHandler()
        {
            ExceptionRethrowPolicy = ExceptionRethrowPolicy.Swallows;

            _ExceptionSinks = new List<ExceptionSink>();
            AddExceptionSink<MessageBoxExceptionSink>();
        }

        /// <summary>
        /// Gets or sets the source of the senders. This value may be overridden by sinks.
        /// Initial value is the name of the process.
        /// </summary>
        public static string Source
        {
            get
            {
                if (String.IsNullOrEmpty(_Source))
                    using (Process process = Process.GetCurrentProcess())
                        _Source = process.ProcessName;

                return _Source;
            }
            set
            {
                _Source = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether exceptions remaining after all sinks have been processed
        /// should be rethrown. The default is not to rethrow exceptions.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "The current design requires that the policy may be updated, but not read.")]
        public static ExceptionRethrowPolicy ExceptionRethrowPolicy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exception messages should include a timestamp.
        /// The default is not to include a timestamp.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "The current design requires that the policy may be updated, but not read.")]
        public static bool IncludeTimestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exception messages should include a full stacktrace as well as a simple 
        /// message based on the exception. The default is not to include a full stacktrace.
        /// Stack traces are usually worth including in the logs, in order to ease detection of problems in the field.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "The current design requires that the policy may be updated, but not read.")]
        public static bool IncludeFullStacktrace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exception messages should include the call stack at the point of the exception.
        /// The default is not to include the call stack. Call stacks can be useful for debugging, but in general provide little 
        /// benefit in the logs, particularly in the field.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "The current design requires that the policy may be updated, but not read.")]
        public static bool IncludeCallStack { get; set; }

        /// <summary>
        /// Gets an object that disables the exception sinks globally until
        /// the returned object is disposed via a using statement.
        /// </summary>
        /// <example>
        /// using (ExceptionHandler.SinkDisabler)
        /// {
        ///     // some code here that will not consult the registered exception sinks
        /// }
        /// </example>
        public static IDisposable SinkDisabler
        {
            get { return new SinkDisableHelper(); }
        }

        /// <summary>
        /// Adds an exception sink. Duplicate sinks are not added.
        /// </summary>
        [Obsolete("Please use the generic AddExceptionSink method instead.")]
        public static void AddExceptionSink(ExceptionSink sink)
        {
            lock (_LockMe)
            {
                if (!_ExceptionSinks.Contains(sink))
                    _ExceptionSinks.Add(sink);
            }
        }

        /// <summary>
        /// Adds an exception sink with the given type. The sink is added if it
        /// does not already exist in the list.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "GalvoMex.ExceptionHandling.ExceptionSink.LogException(System.Exception,System.String,System.String)",
            Justification = "Sinks that disable exceptions must cater for null as a valid argument.")]
        public static void AddExceptionSink<T>() where T : ExceptionSink, new()
        {
            lock (_LockMe)
            {
                var sink = new T();
                if (!_ExceptionSinks.Contains(sink))
                    _ExceptionSinks.Add(sink);
            }
        }

        /// <summary>
        /// Removes the exception sink of the given type if it is present in the list.
        /// </summary>
        public static void RemoveExceptionSink<T>() where T : ExceptionSink
        {
            lock (_LockMe)
            {
                var test = _ExceptionSinks.Find(match => match.GetType() == typeof(T));
                if (test != null)
                    _ExceptionSinks.Remove(test);
            }
        }


        /// <summary>
        /// Clears the current exception sinks.
        /// </summary>
        public static void ClearExceptionSinks()
        {
            lock (_LockMe)
                _ExceptionSinks.Clear();
        }

        /// <summary>
        /// <para>Handles the exception by passing the optional message and source objects to each of the 
        /// current exception sinks. The source may be overwritten by the sink anyway, typically
        /// with the type name of the caller or the name of the wrapping application.</para>
        /// <para>The exception is also logged independently of the sinks using ELROVANDiagnostics.</para>
        /// </summary>
        public static void Exception(string message, string source) { Exception(null, message, source); }
        private static void Exception(Exception ex, string message, string source)
        {
            if (_SinksEnabled)
                using (var sinks = CopySinks().GetEnumerator())
                    while (sinks.MoveNext())
                        if (ex == null) 
                            sinks.Current.LogException(message, source);
                        else
                            sinks.Current.LogException(ex, message, source);

            ELROVANDiagnostics.TraceWithException(ELROVANDiagnostics.LogSeverity.Error, ex, source, message);
        }

        private static List<ExceptionSink> CopySinks()
        {
            lock (_LockMe)
                return new List<ExceptionSink>(_ExceptionSinks);
        }

        /// <summary>
        /// <para>Handles the exception by passing it on to each of the current exception sinks as 
        /// well as logging it using ELROVANDiagnostics. Any side-effects triggered by the sinks are possible. 
        /// No exceptions whatcoever will be thrown by this method and you are advised always to use it in 
        /// a top level try statement and not rethrow exceptions.</para>
        /// </summary>
        /// <param name="ex">The exception to test and convert</param>
        public static void HandleException(this Exception ex)
        {
            HandleException(ex, String.Empty, new Object[] { });
        }

        /// <summary>
        /// <para>Handles the exception by passing it on to each of the current exception sinks as 
        /// well as logging it using ELROVANDiagnostics. Any side-effects triggered by the sinks are possible. 
        /// No exceptions whatcoever will be thrown by this method and you are advised always to use it in 
        /// a top level try statement and not rethrow exceptions.</para>
        /// <para><paramref name="args"/> will be passed to String.Format in combination with <paramref name="extraInfo"/>
        /// if <paramref name="args"/> is not null and has Length > 0.</para>
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This method must never throw any exceptions of any kind, hence the catch (Exception ex).")]
        public static void HandleException(Exception ex, string extraInfo, params Object[] args)
        {
            try
            {
                // Ignore the exception wholesale if the sinks are disabled on the current thread
                if (ThreadSinkDisablerManager.HasDisablersForThread(Thread.CurrentThread.ManagedThreadId))
                    return;

                var stacktrace = string.Empty;
                if (null != ex.StackTrace)
                    stacktrace = DeobfuscationSupport.Map(ex.StackTrace);

                var processedTrace = new StringBuilder();

                var culture = CultureInfo.InvariantCulture;
                if (IncludeTimestamp)
                    processedTrace.AppendLine(string.Format(culture, "[{0}] Problem occurred!\n{1}", System.DateTime.Now.ToString("dd-MM-yyyy"), ex.Message));
                else
                    processedTrace.AppendLine(string.Format(culture, "Problem occurred!\n{0}", ex.Message));

                if (!string.IsNullOrWhiteSpace(extraInfo))
                    try
                    {
                        if (args != null && args.Length > 0)
                            extraInfo = string.Format(culture, extraInfo, args);
                    }
                    catch
                    {

                    }
                    finally
                    {
                        processedTrace.AppendLine();
                        processedTrace.AppendLine(extraInfo);
                    }

                // Follow exception chains down to know root causes
                var innerException = ex.InnerException;
                for (; innerException != null; innerException = innerException.InnerException)
                {
                    processedTrace.AppendLine();
                    processedTrace.AppendLine(string.Format(culture, "#Linking to InnerException#\n{0}", innerException.Message));
                }


                // Debugger.IsAttached == true is not the same as when you've got a remote debugger attached,
                // so the debugging registry key is consulted as well.
                var shouldIncludeFullStackTrace = IncludeFullStacktrace || Debugger.IsAttached;
                if (!shouldIncludeFullStackTrace)
                {
                    try
                    {
                        using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Infinity Group\Global Software Settings", false))
                            if (registryKey != null)
                                shouldIncludeFullStackTrace = 1 == (int)registryKey.GetValue("Debugging", 0, RegistryValueOptions.None);
                    }
                    catch
                    {
                    }
                }

                var shouldIncludeCallStack = IncludeCallStack || Debugger.IsAttached;
                if (!shouldIncludeCallStack)
                {
                    try
                    {
                        using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Infinity Group\Global Software Settings", false))
                            if (registryKey != null)
                                shouldIncludeCallStack = 1 == (int)registryKey.GetValue("CallStack", 0, RegistryValueOptions.None);
                    }
                    catch
                    {
                    }
                }

                // get current process informational version and log it
                // this is a bit expensive, but very usefull for debugging
                var informationalVersion = AssemblyInfoFactory.ForEntryAssembly().InformationalVersion;
                if (!string.IsNullOrWhiteSpace(informationalVersion))
                {
                    processedTrace.AppendLine();
                    processedTrace.AppendLine(string.Format(culture, ">> process informational version: {0}", informationalVersion));
                }

                if (shouldIncludeFullStackTrace)
                {
                    processedTrace.AppendLine();
                    processedTrace.AppendLine(">> Stack Trace: ");
                    processedTrace.AppendLine(stacktrace);
                }
                else
                {
                    processedTrace.AppendLine();
                    processedTrace.AppendLine(stacktrace.Split('\n')[0]);
                }

                if (shouldIncludeCallStack)
                {
                    processedTrace.AppendLine();
                    processedTrace.AppendLine(">> Call Stack: ");
                    StackFrame[] stackFrames = new StackTrace(true).GetFrames();
                    foreach (var frame in stackFrames
                        .Select(f => new { f, method = f.GetMethod() })
                        .Where(a => a.method.DeclaringType != typeof(ExceptionHandler))
                        .Select(a => new { method = a.method, f = a.f }))
                    {
                        var shortStackTrace = new StackTrace(frame.f);
                        processedTrace.Append(DeobfuscationSupport.Map(shortStackTrace.ToString()));
                    }
                }

                Exception(ex, processedTrace.ToString(), Source);
            }
            catch
            {
                /*ignore all errors - THIS IS CRUCIAL*/
            }
            finally
            {
                // Rethrow if desired
                switch (ExceptionRethrowPolicy)
                {
                    case ExceptionRethrowPolicy.Spitz:
                        throw new RethrownException(ex);
                }
            }
        }

        /// <summary>
        /// Fetches an object that will cause the ExceptionHandler
        /// to ignore all attempts to handle exceptions on the current thread until
        /// disposed. This method is useful where an exception might be handled many times
        /// and each handle operation is time consuming.
        /// </summary>
        /// <param name="label">A label to describe the current operation that could
        /// throw an exception; only useful for debugging purposes.</param>
        /// <returns>An IDisposable object that ends the current ignore operation
        /// when disposed.</returns>
        public static IDisposable GetThreadSinkDisabler(string label = "")
        {
            var disabler = new ThreadSinkDisablerManager.ThreadSinkDisabler(label);
            ThreadSinkDisablerManager.RegisterHelper(disabler);
            return disabler;
        }

        /// <summary>
        /// An IDisposable service that disables sinks until Disposed.
        /// </summary>
        private class SinkDisableHelper : IDisposable
        {
            private bool _Acquired;
            /// <summary>
            /// Initializes a new instance of the SinkDisableHelper
            /// </summary>
            public SinkDisableHelper()
            {
                ELROVANDiagnostics.TraceWarning("SinkDisableHelper entering semaphore on thread {0}.", Thread.CurrentThread.ManagedThreadId);
                if (_Semaphore.Wait(TimeSpan.FromMinutes(1)))
                {
                    _Acquired = true;
                    _SinksEnabled = false;
                }
            }

            /// <summary>
            /// Releases the semaphore and re-enables sinks.
            /// </summary>
            public void Dispose()
            {
                ELROVANDiagnostics.TraceWarning("SinkDisableHelper released semaphore on thread {0}.", Thread.CurrentThread.ManagedThreadId);
                if (!_Acquired)
                    return;
                _Acquired = false;
                _SinksEnabled = true;
                _Semaphore.Release();
            }
        }
    }
}
