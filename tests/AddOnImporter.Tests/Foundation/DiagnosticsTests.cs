/*
 * Tests the exception-handling and logging setup and the Singleton helper. ExceptionHandler keeps
 * a process-wide list of sinks and a rethrow policy. Tests that touch them register a recording
 * sink through WithRecordingSink, which removes it and resets the policy to Swallows even when an
 * assertion fails. The logging test writes a severity threshold into the current user's registry,
 * runs the configuration setup with a temporary log file, replaces the registered sinks with the
 * console sink, and afterwards restores the default trace logger and the handler flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvoMex;
using GalvoMex.ExceptionHandling;
using Microsoft.Win32;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class DiagnosticsTests
    {
        /// <summary>
        /// Sinks are registered by type, so the test never holds the instance; the static list is
        /// where the messages can be read back.
        /// </summary>
        public class RecordingSink : ExceptionSink
        {
            public static readonly List<string> Messages = new List<string>();
            public override void LogException(string message, string source) { Messages.Add(message); }
        }

        private static void WithRecordingSink(Action test)
        {
            // Cleared first because the list is static and outlives each test.
            RecordingSink.Messages.Clear();
            ExceptionHandler.AddExceptionSink<RecordingSink>();
            // Cleanup runs in finally so a failing assertion does not leave the sink or a changed
            // policy behind for later tests.
            try { test(); }
            finally { ExceptionHandler.RemoveExceptionSink<RecordingSink>(); ExceptionHandler.ExceptionRethrowPolicy = ExceptionRethrowPolicy.Swallows; }
        }

        [Fact]
        public void HandledExceptionReachesTheSinksWithItsContext()
        {
            WithRecordingSink(() =>
            {
                // The message for a wrapped exception carries the inner exception's text as well
                // as the outer one's.
                new InvalidOperationException("outer", new IOException("root cause")).HandleException();
                // Format arguments are applied to the context text, giving "while copying a.txt".
                ExceptionHandler.HandleException(new Exception("second"), "while copying {0}", "a.txt");

                Assert.Equal(2, RecordingSink.Messages.Count);
                Assert.Contains("outer", RecordingSink.Messages[0]);
                Assert.Contains("root cause", RecordingSink.Messages[0]);
                Assert.Contains("while copying a.txt", RecordingSink.Messages[1]);
            });
        }

        [Fact]
        public void ThreadSinkDisablerSilencesAndSpitzPolicyRethrows()
        {
            WithRecordingSink(() =>
            {
                // While the disabler is alive, exceptions handled on this thread reach no sink;
                // after disposal, delivery resumes, as the single message below shows.
                using (ExceptionHandler.GetThreadSinkDisabler("test"))
                    ExceptionHandler.HandleException(new Exception("hidden"), string.Empty);
                Assert.Empty(RecordingSink.Messages);

                var ex = new Exception("spat");
                // Under Spitz the handler still logs the exception, then throws a
                // RethrownException whose InnerException is the original instance.
                ExceptionHandler.ExceptionRethrowPolicy = ExceptionRethrowPolicy.Spitz;
                Assert.Same(ex, Assert.Throws<RethrownException>(() => ex.HandleException()).InnerException);
                Assert.Single(RecordingSink.Messages);
            });
        }

        [Fact]
        public void LoggingSetupTracesToTheLogFileFromTheRegistrySeverity()
        {
            var logFile = Path.Combine(Path.GetTempPath(), "am-foundation-" + Guid.NewGuid().ToString("N") + ".log");
            var options = new RegistryLocation(RegistryHive.CurrentUser, ExceptionsAndLoggingConfiguration.Constants.REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS);
            // Warning is stored as the threshold before Setup reads it, so the Info trace is
            // dropped and the Warning trace kept.
            Assert.True(RegistryOperations.SetDWord(options, "LogBasedOnSeverity", (int)ELROVANDiagnostics.LogSeverity.Warning));
            try
            {
                // EnableFileLogs with an absolute file name directs traces to the temporary file.
                ExceptionsAndLoggingConfiguration.Setup(new ExceptionsAndLoggingConfiguration.ConfigOptions { EnableFileLogs = true, LogfileAbsoluteName = logFile });
                // the event log sink that Setup registers is not wanted here
                ExceptionHandler.ClearExceptionSinks();
                ExceptionHandler.AddExceptionSink<ConsoleExceptionSink>();

                ELROVANDiagnostics.TraceInfo("info {0}", "dropped");
                ELROVANDiagnostics.TraceWarning("warning {0}", "kept");
                ExceptionHandler.HandleException(new Exception("handled failure"));

                ELROVANDiagnostics.RemoveAllLoggers();
                var log = File.ReadAllText(logFile);
                Assert.DoesNotContain("dropped", log);
                Assert.Contains("warning kept", log);
                Assert.Contains("handled failure", log);
                // A null options object makes Setup throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => ExceptionsAndLoggingConfiguration.Setup(null));
            }
            finally
            {
                // Restores the process-wide defaults the other tests expect, one trace logger at
                // Info with the stack, call-stack and timestamp flags off, then removes the
                // registry key and the file.
                ELROVANDiagnostics.RemoveAllLoggers();
                ELROVANDiagnostics.AddELROVANTraceLogger(ELROVANDiagnostics.LogSeverity.Info);
                ExceptionHandler.IncludeFullStacktrace = ExceptionHandler.IncludeCallStack = ExceptionHandler.IncludeTimestamp = false;
                RegistryOperations.DeleteKey(options);
                File.Delete(logFile);
            }
        }

        /// <summary>
        /// The constructor is private, yet Singleton still creates the instance; Created counts
        /// each construction.
        /// </summary>
        private class Service
        {
            public static int Created;
            private Service() { Created++; }
        }

        public class PublicOnly { }

        [Fact]
        public void SingletonCreatesOneInstanceThroughItsHiddenConstructor()
        {
            var first = Singleton<Service>.Instance;
            Assert.Same(first, Singleton<Service>.Instance);
            // Reset drops the cached instance, so the next access builds a second one, which is
            // why Created ends at 2.
            Singleton<Service>.Reset();
            Assert.NotSame(first, Singleton<Service>.Instance);
            Assert.Equal(2, Service.Created);
            // A type whose only constructor is public is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Singleton<PublicOnly>.Instance);
        }
    }
}
