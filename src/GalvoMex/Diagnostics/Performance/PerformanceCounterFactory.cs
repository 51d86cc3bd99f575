/*
 * Opens a System.Diagnostics performance counter behind the IRESPerformanceCounter interface, or
 * returns a NullPerformanceCounter when the category or counter is absent or opening it throws.
 * Either way callers get a non-null counter object. The four-argument overload forwards with an
 * empty instance name.
 */
using System;
using System.Diagnostics;

namespace GalvoMex.Diagnostics.Performance
{
    /// <summary>
    /// Creates performance counters; where the counter cannot be opened (category missing, no rights,
    /// platform without performance counters) a <see cref="NullPerformanceCounter"/> is returned.
    /// </summary>
    public static class PerformanceCounterFactory
    {
        public static IRESPerformanceCounter Create(string categoryName, string counterName, string machineName, bool readOnly)
        {
            return Create(categoryName, counterName, machineName, string.Empty, readOnly);
        }

        public static IRESPerformanceCounter Create(string categoryName, string counterName, string machineName, string instanceName, bool readOnly)
        {
            // A null or empty machine name becomes ".", which the PerformanceCounter API treats as
            // the local machine.
            var machine = string.IsNullOrEmpty(machineName) ? "." : machineName;
            try
            {
                // Both the category and the counter must exist. If either check fails, control
                // falls through to the null counter without any trace line. A null instance name
                // is passed on as empty.
                if (PerformanceCounterCategory.Exists(categoryName, machine) && PerformanceCounterCategory.CounterExists(counterName, categoryName, machine))
                    return new SystemPerformanceCounter(new PerformanceCounter(categoryName, counterName, instanceName ?? string.Empty, machine) { ReadOnly = readOnly });
            }
            catch (Exception ex)
            {
                // An exception from the existence checks or the constructor is traced at debug
                // level with only its message, and then the null counter is returned.
                ELROVANDiagnostics.TraceDebug("Performance counter '{0}\\{1}' is not available: {2}", categoryName, counterName, ex.Message);
            }
            return new NullPerformanceCounter();
        }

        /// <summary>
        /// This adapter passes each call straight to the wrapped counter and returns the counter's
        /// new value.
        /// </summary>
        private sealed class SystemPerformanceCounter : IRESPerformanceCounter
        {
            private readonly PerformanceCounter _Counter;

            public SystemPerformanceCounter(PerformanceCounter counter)
            {
                _Counter = counter;
            }

            public long Increment()
            {
                return _Counter.Increment();
            }

            public long IncrementBy(long value)
            {
                return _Counter.IncrementBy(value);
            }

            public long Decrement()
            {
                return _Counter.Decrement();
            }
        }
    }
}
