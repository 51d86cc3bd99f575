/*
 * Manages Windows services. ServiceOperations.TryStartService uses ServiceController to start a
 * service and wait for it to run. ServiceControlManager calls advapi32 directly to create and
 * delete services and to read and set restart-on-failure actions. An instance holds a service
 * control manager handle opened in the constructor and closed in Dispose. Each method opens its
 * own service handle through the private OpenService and closes it before returning. The static
 * Try* methods catch failures and report them as Result values instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace GalvoMex
{
    /// <summary>
    /// Service types (SERVICE_* values of the Windows service control manager).
    /// </summary>
    [Flags]
    public enum ServiceTypes
    {
        /// <summary>
        /// Flag values cast to int and passed as the service type at CreateService.
        /// </summary>
        KernelDriver = 0x1,
        FileSystemDriver = 0x2,
        Win32OwnProcess = 0x10,
        Win32ShareProcess = 0x20,
        InteractiveProcess = 0x100
    }

    /// <summary>
    /// Start types of a service (SERVICE_*_START values).
    /// </summary>
    public enum ServiceStartOptions
    {
        /// <summary>
        /// Cast to int and passed as the start type at CreateService.
        /// </summary>
        BootStart = 0,
        SystemStart = 1,
        AutoStart = 2,
        DemandStart = 3,
        Disabled = 4
    }

    public static partial class ServiceOperations
    {
        public static Result TryStartService(string serviceName)
        {
            const int startServiceTimeout = 30000;

            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        // A start request is sent only when the service is not already starting.
                        if (service.Status != ServiceControllerStatus.StartPending)
                            service.Start();

                        // A timeout throws here and is caught below, becoming a FailedResult.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(startServiceTimeout));
                    }

                    return service.Status == ServiceControllerStatus.Running
                        ? Result.OKResult
                        : new FailedResult($"Failed to start {serviceName}. The service status is {service.Status}");
                }
            }
            catch (Exception e)
            {
                return new FailedResult(e);
            }
        }
    }

    /// <summary>
    /// Access to the Windows service control manager (advapi32) for what ServiceController does not offer:
    /// creating and deleting services and their restart-on-failure settings. Windows only.
    /// </summary>
    public sealed class ServiceControlManager : IDisposable
    {
        /// <summary>
        /// Access rights requested when the manager and service handles are opened.
        /// </summary>
        private const int SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const int SERVICE_ALL_ACCESS = 0xF01FF;
        private const int SERVICE_QUERY_CONFIG = 0x1;
        private const int SERVICE_CHANGE_CONFIG = 0x2;
        private const int SERVICE_START = 0x10;
        private const int DELETE = 0x10000;
        private const int SERVICE_ERROR_NORMAL = 1;
        private const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;
        private const int SC_ACTION_RESTART = 1;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// One minute before each restart.
        /// </summary>
        private const int RESTART_DELAY_MS = 60000;
        /// <summary>
        /// Seconds; the failure count resets after a day without failures.
        /// </summary>
        private const int FAILURE_RESET_PERIOD_S = 86400;

        private IntPtr _Handle;

        public ServiceControlManager()
        {
            // Null machine and database names open the local machine's active service database.
            _Handle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (_Handle == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// True if one of the failure actions of the service restarts it.
        /// </summary>
        public bool HasRestartOnFailure(string serviceName)
        {
            var service = OpenService(serviceName, SERVICE_QUERY_CONFIG);
            try
            {
                // This first call, with no buffer, only learns the size needed; any error other
                // than ERROR_INSUFFICIENT_BUFFER is thrown.
                QueryServiceConfig2(service, SERVICE_CONFIG_FAILURE_ACTIONS, IntPtr.Zero, 0, out int needed);
                var error = Marshal.GetLastWin32Error();
                if (error != ERROR_INSUFFICIENT_BUFFER)
                    throw new Win32Exception(error);

                var buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!QueryServiceConfig2(service, SERVICE_CONFIG_FAILURE_ACTIONS, buffer, needed, out needed))
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                    // The structure sits at the start of the buffer, and lpsaActions points to the
                    // action array, which is read element by element using the native SC_ACTION
                    // size.
                    var failureActions = (SERVICE_FAILURE_ACTIONS)Marshal.PtrToStructure(buffer, typeof(SERVICE_FAILURE_ACTIONS));
                    var actionSize = Marshal.SizeOf(typeof(SC_ACTION));
                    for (var i = 0; i < failureActions.cActions; i++)
                    {
                        var action = (SC_ACTION)Marshal.PtrToStructure(failureActions.lpsaActions + i * actionSize, typeof(SC_ACTION));
                        if (action.Type == SC_ACTION_RESTART)
                            return true;
                    }
                    return false;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                // Runs on every path, including exceptions and the early return true.
                CloseServiceHandle(service);
            }
        }

        /// <summary>
        /// Lets the service control manager restart the service (after a minute) on its first three failures.
        /// </summary>
        public void SetRestartOnFailure(string serviceName)
        {
            // SERVICE_START is requested together with config change because the actions set here
            // restart the service. The handle is opened before any allocation, so a failed open
            // leaves nothing to free.
            var service = OpenService(serviceName, SERVICE_CHANGE_CONFIG | SERVICE_START);
            var actionSize = Marshal.SizeOf(typeof(SC_ACTION));
            // Native array of three SC_ACTION entries referenced by lpsaActions; it must stay
            // allocated until ChangeServiceConfig2 returns.
            var actions = Marshal.AllocHGlobal(3 * actionSize);
            try
            {
                for (var i = 0; i < 3; i++)
                    Marshal.StructureToPtr(new SC_ACTION { Type = SC_ACTION_RESTART, Delay = RESTART_DELAY_MS }, actions + i * actionSize, false);

                // The reboot message and command stay null, so only the restart actions and reset
                // period are set.
                var failureActions = new SERVICE_FAILURE_ACTIONS { dwResetPeriod = FAILURE_RESET_PERIOD_S, cActions = 3, lpsaActions = actions };
                if (!ChangeServiceConfig2(service, SERVICE_CONFIG_FAILURE_ACTIONS, ref failureActions))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                Marshal.FreeHGlobal(actions);
                CloseServiceHandle(service);
            }
        }

        public static Result TryCreateService(string serviceName, string displayName, ServiceTypes serviceType, string serviceFilePath, string loadOrderGroup, IEnumerable<string> dependencies)
        {
            // The overload without a start type installs the service to start automatically.
            return TryCreateService(serviceName, displayName, serviceType, serviceFilePath, ServiceStartOptions.AutoStart, loadOrderGroup, dependencies);
        }

        /// <summary>
        /// Installs a service running as LocalSystem.
        /// </summary>
        public static Result TryCreateService(string serviceName, string displayName, ServiceTypes serviceType, string serviceFilePath, ServiceStartOptions startType, string loadOrderGroup, IEnumerable<string> dependencies)
        {
            try
            {
                // Each call opens and disposes its own manager handle.
                using (var manager = new ServiceControlManager())
                {
                    // A double-null-terminated list: {"A","B"} becomes "A\0B\0\0", an empty
                    // sequence becomes "\0", and null passes no dependencies.
                    var dependencyList = dependencies == null ? null : string.Concat(dependencies.Select(d => d + "\0")) + "\0";
                    // The null account name and password make the service run as LocalSystem;
                    // IntPtr.Zero requests no tag id.
                    var service = CreateService(manager._Handle, serviceName, displayName, SERVICE_ALL_ACCESS, (int)serviceType, (int)startType,
                        SERVICE_ERROR_NORMAL, serviceFilePath, string.IsNullOrEmpty(loadOrderGroup) ? null : loadOrderGroup, IntPtr.Zero, dependencyList, null, null);
                    if (service == IntPtr.Zero)
                        return new FailedResult(new Win32Exception(Marshal.GetLastWin32Error()), "Failed to create service {0}", serviceName);

                    // The returned handle is not needed after creation, so it is closed at once.
                    CloseServiceHandle(service);
                    return Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }

        public static Result TryDeleteService(string serviceName)
        {
            try
            {
                using (var manager = new ServiceControlManager())
                {
                    // A missing service throws Win32Exception here, which is caught below and
                    // returned as a FailedResult.
                    var service = manager.OpenService(serviceName, DELETE);
                    try
                    {
                        if (!DeleteService(service))
                            return new FailedResult(new Win32Exception(Marshal.GetLastWin32Error()), "Failed to delete service {0}", serviceName);
                    }
                    finally
                    {
                        CloseServiceHandle(service);
                    }
                    return Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Safe to call more than once; the handle is zeroed, so later calls to OpenService throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (_Handle != IntPtr.Zero)
            {
                CloseServiceHandle(_Handle);
                _Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Turns a zero handle into a Win32Exception carrying the last error. The caller owns the
        /// returned handle and must close it with CloseServiceHandle.
        /// </summary>
        private IntPtr OpenService(string serviceName, int access)
        {
            if (_Handle == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(ServiceControlManager));

            var service = OpenService(_Handle, serviceName, access);
            if (service == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return service;
        }

        /// <summary>
        /// Laid out sequentially to match the native action record read and written through
        /// Marshal.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SC_ACTION
        {
            public int Type;
            public int Delay;
        }

        /// <summary>
        /// The two strings marshal as Unicode string pointers; null leaves the native field empty.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>
        /// SetLastError on these imports lets Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, int desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, int desiredAccess, int serviceType, int startType,
            int errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool QueryServiceConfig2(IntPtr service, int infoLevel, IntPtr buffer, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_FAILURE_ACTIONS info);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}
