using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalvoMex;
using GalvoMex.ExceptionHandling;
using Xunit;

// The tests share static state (Datastore, singletons, the registry): run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace AddOnImporter.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Handled exceptions go to the console instead of the message box that the program shows by default,
        /// which would wait for a click.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // A registry of the test run's own (Mono keeps the registry in files), so no test sees another run's keys.
            string run = Path.Combine(Path.GetTempPath(), "am-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(run, "registry"));
            // and a certificate store and key pairs of its own (Mono keeps them under the user's configuration folder)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(run, "config"));
            // and a file dialog state of its own: Mono's dialog reopens the folder it last showed (kept in ~/.mono/mwf_config)
            // and spins on Open when that folder is gone since, such as another checkout's.
            Type dialogConfig = Type.GetType("System.Windows.Forms.MWFConfig+MWFConfigInstance, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            foreach (string field in new[] { "default_file_name", "full_file_name" })
                dialogConfig?.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(run, "mwf_config"));
            ExceptionHandler.ClearExceptionSinks();
            ExceptionHandler.AddExceptionSink<ConsoleExceptionSink>();
        }
    }
}
