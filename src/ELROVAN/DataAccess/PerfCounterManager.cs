/*
 * Tracks how many database clients are active, using Windows performance counters. A
 * single-instance category holds one total, and a multi-instance category holds one count per
 * instance name. The static constructor creates both categories once, before any manager is built.
 * Each manager wraps a DbClientCounters, which moves the shared total and its own instance counter
 * together on every change.
 */
using GalvoMex;
using GalvoMex.Diagnostics.Performance;
using System;
using System.Diagnostics;

namespace ELROVAN.DataAccess
{
    internal class PerfCounterManager
    {
        private const string CATEGORY_NAME = "ELROVAN DataAccess";
        private const string CATEGORY_PER_INSTANCE_NAME = "ELROVAN DataAccess Per Instance";
        private const string COUNTERNAME = "# db clients active";

        private IRESPerformanceCounter _dbClientCounter;

        /// <summary>
        /// Runs before the first instance is built, so the categories exist before DbClientCounters
        /// opens counters in them.
        /// </summary>
        static PerfCounterManager()
        {
            CreateCategory();
        }

        public PerfCounterManager(string instanceName)
        {
            _dbClientCounter = new DbClientCounters(instanceName);
        }

        public IRESPerformanceCounter DBClientCounter
        {
            get { return _dbClientCounter; }
        }

        private static void CreateCategory()
        {
            CreateCategory(CATEGORY_NAME, PerformanceCounterCategoryType.SingleInstance);
            CreateCategory(CATEGORY_PER_INSTANCE_NAME, PerformanceCounterCategoryType.MultiInstance);
        }

        /// <summary>
        /// Only creates a category that does not exist yet, since Create throws if it already does.
        /// Any failure is traced as a warning and swallowed, so the category may be absent
        /// afterwards.
        /// </summary>
        private static void CreateCategory(string categoryName, PerformanceCounterCategoryType type)
        {
            try
            {
                if (PerformanceCounterCategory.Exists(categoryName) == false)
                {
                    CounterCreationDataCollection counterData = new CounterCreationDataCollection();
                    CounterCreationData counterCreationData;

                    counterCreationData = new CounterCreationData
                    {
                        CounterName = COUNTERNAME,
                        CounterHelp = "The number of DBCLient instances, eg db connections, made to Quamenia Service Manager.",
                        CounterType = PerformanceCounterType.NumberOfItems32
                    };

                    counterData.Add(counterCreationData);
                    PerformanceCounterCategory.Create(categoryName, "Monitoring DataAccess DBClient",
                                                                    type, counterData);
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Unable to create performance counter category '{0}' of type '{1}'.  Exception thrown is {2}", categoryName, type, ex);
            }
        }
        /// <summary>
        /// Fans each change out to two counters. Callers always get back the per-instance value,
        /// never the total.
        /// </summary>
        private class DbClientCounters : IRESPerformanceCounter
        {
            private IRESPerformanceCounter _dbClientCounter;
            private IRESPerformanceCounter _dbClientCounterInstance;


            public DbClientCounters(string instanceName)
            {
                _dbClientCounter = PerformanceCounterFactory.Create(CATEGORY_NAME, COUNTERNAME, System.String.Empty, false);
                // Passing instanceName makes each manager report under its own instance, while the
                // total above has no instance name.
                _dbClientCounterInstance = PerformanceCounterFactory.Create(CATEGORY_PER_INSTANCE_NAME, COUNTERNAME, System.String.Empty, instanceName, false);
            }

            /// <summary>
            /// With the total at 5 and this instance at 2, Increment moves them to 6 and 3 and
            /// returns 3.
            /// </summary>
            public long Increment()
            {
                _dbClientCounter.Increment();
                return _dbClientCounterInstance.Increment();
            }

            public long IncrementBy(long value)
            {
                _dbClientCounter.IncrementBy(value);
                return _dbClientCounterInstance.IncrementBy(value);
            }

            /// <summary>
            /// Mirrors Increment, so each client should decrement exactly once for every increment
            /// to keep both counts balanced.
            /// </summary>
            public long Decrement()
            {
                _dbClientCounter.Decrement();
                return _dbClientCounterInstance.Decrement();
            }
        }
    }
}
