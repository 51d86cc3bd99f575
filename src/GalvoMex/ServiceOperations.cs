/*
 * Stops, restarts and queries Windows services through ServiceController and reports the outcome
 * as a Result instead of throwing. Creating, deleting and configuring restart-on-failure are
 * passed on to ServiceControlManager. Each obsolete method forwards to the matching Try method. A
 * restart runs the stop first and only tries the start if the stop succeeded. Exceptions become
 * FailedResult values, and some are also sent to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace GalvoMex
{
    public static partial class ServiceOperations
    {
        [Obsolete("Use TryStartService instead.")]
        public static Result StartService(string serviceName)
        {
            return TryStartService(serviceName);
        }

        [Obsolete("Use TryStopService instead.")]
        public static Result StopService(string serviceName)
        {
            return TryStopService(serviceName);
        }

        public static Result TryStopService(string serviceName)
        {
            // The stop waits at most 30000 ms, that is 30 seconds.
            const int stopServiceTimeout = 30000;

            var serviceIsRunning = false;
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    // Stop is only sent to a Running service. A service in any other state is left
                    // alone, and the status check below decides the result, so StopPending or
                    // Paused is reported as a failure.
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        serviceIsRunning = true;
                        var timeout = TimeSpan.FromMilliseconds(stopServiceTimeout);

                        service.Stop();
                        // If the wait runs out, the timeout exception is not an
                        // InvalidOperationException, so the general catch turns it into a
                        // FailedResult.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }

                    return service.Status == ServiceControllerStatus.Stopped
                        ? Result.OKResult
                        : new FailedResult($"Failed to stop {serviceName}. The service status is {service.Status}");
                }
            }
            catch (InvalidOperationException ioe)
            {
                // If the service was not yet seen running, this exception (for example, the name
                // is unknown) means there is nothing to stop, so the result is OK. After it was
                // seen running, the same exception is a failed stop.
                return serviceIsRunning ? new FailedResult(ioe) : Result.OKResult;
            }
            catch (Exception e)
            {
                return new FailedResult(e);
            }
        }


        /// <summary>
        /// The values 1 to 7 match ServiceControllerStatus numerically, so the cast in
        /// TryGetServiceStatus maps each state by its value.
        /// </summary>
        public enum ServiceStatus
        {
            Stopped = 1,
            StartPending,
            StopPending,
            Running,
            ContinuePending,
            PausePending,
            Paused
        }

        [Obsolete("Use TryRestartService instead.")]
        public static Result RestartService(string serviceName)
        {
            return TryRestartService(serviceName);
        }

        public static Result TryRestartService(string serviceName)
        {
            var stopResult = TryStopService(serviceName);
            // The Result is used as a bool here. A failed stop is returned as it is, and the start
            // is never attempted.
            var result = stopResult ? TryStartService(serviceName) : stopResult;

            return result;
        }

        public static bool IsServiceInstalled(string serviceName)
        {
            var isServiceInstalled = false;

            try
            {
                string name;
                using (var service = new ServiceController(serviceName))
                {
                    name = service.ServiceName;
                }
                // An empty or null name counts as not installed. An unknown service ends in the
                // InvalidOperationException catch, and false is returned.
                isServiceInstalled = !string.IsNullOrEmpty(name);
            }
            catch (InvalidOperationException)
            {
                //service does not exist on the system or user does not have permissions to access it
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return isServiceInstalled;
        }

        public static Result TryGetServiceStatus(string serviceName, out ServiceStatus status)
        {
            // The out value is set before any return. On Unix it stays Stopped and OK is returned
            // without querying anything.
            status = ServiceStatus.Stopped;
            if (Environment.OSVersion.Platform.IsUnix())
                return Result.OKResult;
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    status = (ServiceStatus) service.Status;
                    return Result.OKResult;
                }
            }
            catch (InvalidOperationException e)
            {
                // Expected lookup failures are only returned. Unexpected exceptions are also
                // reported below. In both cases the status stays Stopped.
                return new FailedResult(e);
            }
            catch (Exception e)
            {
                var failedResult = new FailedResult(e);
                ExceptionHandler.HandleException(e);
                return failedResult;
            }
        }
        public static void SetRestartOnFailure(string serviceName)
        {
            try
            {
                using (var serviceControlManager = new ServiceControlManager())
                {
                    // The setting is only written when it is missing. Failures are swallowed after
                    // being reported, so the caller gets no result.
                    if (!serviceControlManager.HasRestartOnFailure(serviceName))
                    {
                        serviceControlManager.SetRestartOnFailure(serviceName);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        public static Result TryCreateService(string serviceName, string displayName, ServiceTypes serviceType, string serviceFilePath, string loadOrderGroup, IEnumerable<string> dependencies)
        {
            // This overload has no start type, so ServiceControlManager picks the start behaviour.
            return ServiceControlManager.TryCreateService(serviceName, displayName, serviceType, serviceFilePath, loadOrderGroup, dependencies);
        }

        public static Result TryCreateService(string serviceName, string displayName, ServiceTypes serviceType, string serviceFilePath, ServiceStartOptions startType, string loadOrderGroup, IEnumerable<string> dependencies)
        {
            return ServiceControlManager.TryCreateService(serviceName, displayName, serviceType, serviceFilePath, startType, loadOrderGroup, dependencies);
        }

        public static Result TryDeleteService(string serviceName)
        {
            return ServiceControlManager.TryDeleteService(serviceName);
        }

    }
}
