/*
 * Configures process-wide exception handling and logging once at startup. Setup takes a
 * ConfigOptions, or the defaults when given null. It hooks the AppDomain unhandled-exception
 * event, resets ExceptionHandler to a single event-log sink and replaces every diagnostic logger,
 * optionally adding a trace logger. When file logging is enabled by option or by the
 * EnableFileLogs registry value, it resolves a file name, then a folder, then builds a FileLogger
 * whose settings come from registry values read through the options' RegistryLocations. The static
 * guard flag is set on the first call and never reset, so Setup can run only once per process.
 */
using Newtonsoft.Json;
using GalvoMex.Diagnostics.Tracing;
using GalvoMex.ExceptionHandling;
using GalvoMex.Security.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;

namespace GalvoMex
{
    public static class ExceptionsAndLoggingConfiguration
    {
        #region Constants
        public static class Constants
        {
            #region ELROVAN Registry Constants

            /// <summary>
            /// Registry key paths under which logging options are looked up by default.
            /// </summary>
            public const string REGISTRYKEY_SOFTWARE_ELROVAN = @"Software\ELROVAN";

            public const string REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS = @"Software\ELROVAN\LoggingOptions";
            #endregion
        }
        #endregion // Constants

        #region ConfigOptions
        /// <summary>
        /// Options for Setup; every constructor chains to the three-argument one, defaulting to the
        /// trace logger on, prefix "reslib" and DefaultRegistryLocations.
        /// </summary>
        public class ConfigOptions
        {
            #region Ctor
            public ConfigOptions(bool includeELROVANTraceLogger, string logfilePrefixName, IEnumerable<RegistryLocation> registryLocations)
            {
                IncludeELROVANTraceLogger = includeELROVANTraceLogger;
                RegistryLocations = registryLocations;
                LogfilePrefixName = logfilePrefixName;
            }
            public ConfigOptions(bool includeELROVANTraceLogger, string logfilePrefixName)
                : this(includeELROVANTraceLogger, logfilePrefixName, DefaultRegistryLocations)
            { }

            public ConfigOptions(string logfilePrefixName, IEnumerable<RegistryLocation> registryLocations)
                : this(true, logfilePrefixName, registryLocations)
            { }

            public ConfigOptions(bool includeELROVANTraceLogger, IEnumerable<RegistryLocation> registryLocations)
                : this(includeELROVANTraceLogger, "reslib", registryLocations)
            { }

            public ConfigOptions(IEnumerable<RegistryLocation> registryLocations)
                : this(true, "reslib", registryLocations)
            { }

            public ConfigOptions()
                : this(true, "reslib", DefaultRegistryLocations)
            { }

            #endregion

            #region Properties
            //set via constructor
            public IEnumerable<RegistryLocation> RegistryLocations { get; private set; }

            /// <summary>
            /// When true, DetermineFileLogger creates a RollingFileLogger instead of a plain
            /// FileLogger.
            /// </summary>
            public bool UseRollingFileLogger { get; set; }

            /// <summary>
            /// True forces the log file to be cleared at start; false leaves the choice to the
            /// ClearExistingLogFileAtStart registry value.
            /// </summary>
            public bool LogFileDeleteExisting { get; set; }

            public bool IncludeELROVANTraceLogger { get; set; }

            /// <summary>
            /// Prefix and absolute name exclude each other: a non-empty prefix clears
            /// LogfileAbsoluteName, while null or empty leaves it intact, so the last non-empty
            /// assignment decides how DetermineLogFilename names the file.
            /// </summary>
            public string LogfilePrefixName
            {
                get { return _logfilePrefixName; }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _logfileAbsoluteName = null;
                    }

                    _logfilePrefixName = value;
                }
            }
            private string _logfilePrefixName;

            /// <summary>
            /// Mirror of LogfilePrefixName: a non-empty absolute name clears the prefix, e.g.
            /// setting "C:\\logs\\a.log" then prefix "app" ends with only the prefix set.
            /// </summary>
            public string LogfileAbsoluteName
            {
                get { return _logfileAbsoluteName; }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _logfilePrefixName = null;
                    }

                    _logfileAbsoluteName = value;
                }
            }
            private string _logfileAbsoluteName;

            /// <summary>
            /// True enables file logging without consulting the registry; false still lets the
            /// EnableFileLogs registry value turn it on.
            /// </summary>
            public bool EnableFileLogs { get; set; }

            public string FileloggerName
            {
                get { return _fileloggerName; }
                set { _fileloggerName = value; }
            }
            /// <summary>
            /// Name under which Setup registers the file logger with ELROVANDiagnostics.
            /// </summary>
            private string _fileloggerName = "ELROVANLogFile";

            #endregion //Properties

            #region Default Registry Locations
            /// <summary>
            /// Iterator property: each enumeration yields new locations, CurrentUser before
            /// LocalMachine, both in the 64-bit registry view.
            /// </summary>
            public static IEnumerable<RegistryLocation> DefaultRegistryLocations
            {
                get
                {
                    yield return new RegistryLocation(RegistryHive.CurrentUser, RegistryView.Registry64, Constants.REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS);
                    yield return new RegistryLocation(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS);
                }
            }

            /// <summary>
            /// Same CurrentUser-then-LocalMachine pair as the defaults, but for a caller-supplied
            /// key path.
            /// </summary>
            public static IEnumerable<RegistryLocation> GetCustomRegistryLocations(string productRegistryKey)
            {
                yield return new RegistryLocation(RegistryHive.CurrentUser, RegistryView.Registry64, productRegistryKey);
                yield return new RegistryLocation(RegistryHive.LocalMachine, RegistryView.Registry64, productRegistryKey);
            }
            #endregion


            /// <summary>
            /// Returns a new instance on each access, so changes to one result do not affect later
            /// defaults.
            /// </summary>
            public static ConfigOptions Default
            {
                get
                {
                    return new ConfigOptions();
                }
            }
        }
        #endregion

        #region private fields and methods
        /// <summary>
        /// Set at the start of the first Setup call; checked to reject any later call.
        /// </summary>
        private static bool _Issetup;

        /// <summary>
        ///  Gets the actual location of the logfile.
        ///  This can differ from the RegistryLocation option when the specified folder doesn't exist,
        ///  or isn't accesible, then the LogLocation will be the temp folder.
        /// </summary>
        public static string LogLocation { get; private set; }

        /// <summary>
        /// Captured once at type initialization; its session id and process id go into generated
        /// log file names.
        /// </summary>
        private static readonly Process _CurrentProcess = Process.GetCurrentProcess();

        #endregion // private fields and methods

        public static void Setup(ConfigOptions options)
        {
            // The flag is set before any configuration work, so a second call throws even if the
            // first one failed partway.
            if (_Issetup)
            {
                throw new InvalidOperationException("Setup() was called multiple times.");
            }
            _Issetup = true;

            if (options == null)
            {
                options = ConfigOptions.Default;
            }

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //ExceptionHandler
            ExceptionHandler.IncludeFullStacktrace = true;
            ExceptionHandler.IncludeCallStack = true;
            ExceptionHandler.IncludeTimestamp = true;

            // Sinks are cleared first so the event-log sink is the only one left after setup.
            ExceptionHandler.ClearExceptionSinks();
            //custom sinks here
            ExceptionHandler.AddExceptionSink<EventLogExceptionSink>();


            //Logging configuration
            ELROVANDiagnostics.RemoveAllLoggers();

            //LogMeMaybe 
            if (options.IncludeELROVANTraceLogger)
            {
                // Trace logger is added at Info severity, independent of the file logger's
                // registry-driven threshold.
                ELROVANDiagnostics.AddELROVANTraceLogger(ELROVANDiagnostics.LogSeverity.Info);
            }

            // The || short-circuits, so the registry is not read when the option already enables
            // file logs.
            if (options.EnableFileLogs || RegistryOperations.GetBooleanFromDWord(options.RegistryLocations, "EnableFileLogs", false))
            {

                // Starts empty so the error message names whatever path had been built before a
                // failure.
                string logfile = string.Empty;
                try
                {
                    // Minimum severity for the file logger comes from the LogBasedOnSeverity
                    // DWORD, read with a default of 1 and converted to LogSeverity.
                    var minSeverity = IntExtensionMethods.ToAnEnum<ELROVANDiagnostics.LogSeverity>(RegistryOperations.GetDWord(options.RegistryLocations, "LogBasedOnSeverity", 1), ELROVANDiagnostics.LogSeverity.Debug, false);
                    
                    var logFilename = DetermineLogFilename(options);

                    // A rooted name fixes the folder itself and the LogFolder registry value is
                    // ignored; a relative name such as "app.log" is placed in the registry folder
                    // or the temp path.
                    if (Path.IsPathRooted(logFilename))
                    {
                        LogLocation = Path.GetDirectoryName(logFilename);
                        logfile = logFilename;
                    }
                    else
                    {
                        LogLocation = DetermineLogLocation(options);
                        logfile = Path.Combine(LogLocation, logFilename);
                    }

                    var fileLogger = DetermineFileLogger(options, logfile);
                    fileLogger.SeverityThreshhold = minSeverity;

                    ELROVANDiagnostics.AddLogger(options.FileloggerName, fileLogger); //configure 'reslogfile' logger
                }
                catch (Exception ex)
                {
                    // Any failure is reported through ExceptionHandler instead of escaping Setup;
                    // the file logger is then not registered, though LogLocation may already be
                    // set.
                    ExceptionHandler.HandleException(ex, "Error setup logfile" + logfile);
                }
                
            }
            
        }

        /// <summary>
        /// Builds the file logger from registry limits and the option flags; LogfileAbsoluteName
        /// and prefix are already resolved into logfile by the caller.
        /// </summary>
        private static FileLogger DetermineFileLogger(ConfigOptions options, string logfile)
        {
            //all settings in bytes.
            const long ONE_MEGABYTE = 1048576; //1024 * 1024;

            long maxlogsize;

            // The int DWORD is multiplied by a long constant, so the product is computed as long,
            // e.g. 10 gives 10485760 bytes; a missing value gives 0.
            maxlogsize = RegistryOperations.GetDWord(options.RegistryLocations, "MaxLogFileSizeMB", 0) * ONE_MEGABYTE;


            int warnOnDiskSpaceThreshhold;
            bool deleteExistingLogfile;

            // Defaults to -1; only positive values are applied below, so 0 or negative keeps the
            // logger's own threshold.
            warnOnDiskSpaceThreshhold = RegistryOperations.GetDWord(options.RegistryLocations, "LogFileWarnDiskThreshhold", -1);
            deleteExistingLogfile = options.LogFileDeleteExisting;

            // The option wins when true; the registry is consulted only when the option is false.
            if (!options.LogFileDeleteExisting)
            {
                deleteExistingLogfile = RegistryOperations.GetBooleanFromDWord(options.RegistryLocations, "ClearExistingLogFileAtStart", false);
            }


            FileLogger fl;
            if (options.UseRollingFileLogger)
            {
                fl = new RollingFileLogger(logfile, deleteExistingLogfile);
            }
            else
            {
                fl = new FileLogger(logfile, deleteExistingLogfile);
            }
            fl.MaxLogFileSizeBytes = maxlogsize;
            if (warnOnDiskSpaceThreshhold > 0)
            {
                fl.ThresholdFreeDiskspacePercent = warnOnDiskSpaceThreshhold;
            }
            return fl;
        }

        /// <summary>
        /// Resolves the folder from the LogFolder registry value, falling back to the temp path
        /// when it is missing, blank or not an existing folder.
        /// </summary>
        private static string DetermineLogLocation(ConfigOptions options)
        {
            string logFolder = RegistryOperations.GetString(options.RegistryLocations, "LogFolder", string.Empty);

            if (string.IsNullOrWhiteSpace(logFolder) || !FolderOperations.FolderExists(logFolder))
            {
                // Warns only when a folder was named but not usable; a simply absent value falls
                // back silently.
                if (!string.IsNullOrWhiteSpace(logFolder))
                {
                    ELROVANDiagnostics.TraceWarning("Could not access folder, temporary folder will be used: " + logFolder);
                }

                logFolder = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(logFolder))
            {
                logFolder = Path.GetTempPath();
            }
            

            return logFolder;
        }

        /// <summary>
        /// Precedence: LogfileAbsoluteName, then the LogFileName registry value, then a name
        /// generated from the prefix, then "reslib.log" when no prefix is set.
        /// </summary>
        private static string DetermineLogFilename(ConfigOptions options)
        {
            string logfile = null;

            if (!string.IsNullOrEmpty(options.LogfileAbsoluteName))
            {
                logfile = options.LogfileAbsoluteName;
                ELROVANDiagnostics.TraceDebug("Using option LogfileAbsoluteName to configure log file location.");
            }
            else
            {
                logfile = RegistryOperations.GetString(options.RegistryLocations, "LogFileName", null);
                ELROVANDiagnostics.TraceDebug("Using RegistryValue LogFileName to configure log file location.");
            }

            // Generation needs a non-empty prefix; with a null prefix and no configured name the
            // result is "reslib.log".
            if (string.IsNullOrEmpty(logfile) && !string.IsNullOrEmpty(options.LogfilePrefixName))
            {
                ELROVANDiagnostics.TraceDebug("No logger file configured.");

                string userInLogname, sessionIdInLogname, pidInLogname;

                try
                {
                    // "$" is stripped from the user name; if reading it fails, the user part is
                    // empty.
                    userInLogname = Environment.UserName.Replace(@"$", string.Empty);
                }
                catch { userInLogname = string.Empty; }

                try
                {
                    // If either process property throws, both session and process id become "0".
                    sessionIdInLogname = _CurrentProcess.SessionId.ToString();
                    pidInLogname = _CurrentProcess.Id.ToString();
                }
                catch { sessionIdInLogname = 0.ToString(); pidInLogname = 0.ToString(); }


                // Example: prefix "reslib", session 1, pid 4242, user "svc" gives
                // "reslib---S1P4242UsvcD" followed by the local time as yyyyMMdd-HHmmss and
                // ".log".
                logfile = string.Format(options.LogfilePrefixName.Replace(@"$", string.Empty) + @"---S{0}P{1}U{2}D{3:yyyyMMdd-HHmmss}.log",
                        sessionIdInLogname, pidInLogname, userInLogname, DateTime.Now);

                // Strips characters not allowed in file names, which user names or prefixes could
                // contain.
                logfile = FileOperations.ReplaceInvalidFileNameChars(logfile, string.Empty);
            }

            return logfile ?? "reslib.log";
        }

        /// <summary>
        /// Traces any unhandled exception as an error; it only logs and does not otherwise handle
        /// the exception.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            var exObj = e.ExceptionObject as Exception;

            // ExceptionObject need not be an Exception, so other objects, or null, are wrapped in
            // one that carries their text.
            if (exObj == null)
            {
                exObj = new Exception(string.Format("(Unhandled) AppDomain.UnhandledException: {0}", e.ExceptionObject == null ? "(null)" : e.ExceptionObject.ToString()));
            }

            ELROVANDiagnostics.TraceError(exObj.ToString());
        }
    }
}
