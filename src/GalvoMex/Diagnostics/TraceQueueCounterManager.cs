/*
 * Sets up a Windows performance counter category with two counters for a log item queue, and
 * exposes wrappers over those counters. The static constructor calls CreateCategory before
 * CreateCounters, so the category is registered before PerformanceCounterFactory is asked for
 * counters in it. CreateCategory creates the category only when it is missing. Any exception
 * during creation is traced as a warning and not rethrown, so CreateCounters still runs
 * afterwards.
 */
using GalvoMex.Diagnostics.Performance;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex.Diagnostics
{
	[ExcludeFromCodeCoverage]
	internal static class TraceQueueCounterManager
	{
		private const string CATEGORY_NAME = "ELROVAN Diagnostics";
		private const string COUNTER_NAME_NUMBER_OF_LOG_ITEMS = "#log items in queue";
		private const string COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND = "log items processed /sec";

		private static IRESPerformanceCounter _QueuedLogItemsCounter;
		private static IRESPerformanceCounter _ProcessedPerSecondslLogItemsCounter;


		/// <summary>
		/// The order matters: the category and its counters must be defined before the counter
		/// wrappers are created over them.
		/// </summary>
		static TraceQueueCounterManager()
		{
			CreateCategory();
			CreateCounters();
		}

		private static void CreateCounters()
		{
			_QueuedLogItemsCounter = PerformanceCounterFactory.Create(CATEGORY_NAME, COUNTER_NAME_NUMBER_OF_LOG_ITEMS, string.Empty, false);
			_ProcessedPerSecondslLogItemsCounter = PerformanceCounterFactory.Create(CATEGORY_NAME, COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND, string.Empty, false);
		}

		public static IRESPerformanceCounter QueuedLogItemsCounter { get { return _QueuedLogItemsCounter; } }
		public static IRESPerformanceCounter ProcessedLogItemsCounter { get { return _ProcessedPerSecondslLogItemsCounter; } }

		public static void CreateCategory()
		{
			try
			{
				// An existing category is kept as it is, even if its counter set differs from the
				// two defined below.
				if (!PerformanceCounterCategory.Exists(CATEGORY_NAME))
				{
					CounterCreationDataCollection col = new CounterCreationDataCollection();

					// NumberOfItems32 reports the raw current value, suited to a queue length that
					// is raised and lowered.
					CounterCreationData counterCreationData = new CounterCreationData
					{
						CounterName = COUNTER_NAME_NUMBER_OF_LOG_ITEMS,
						CounterHelp = "The number of log entries added to Written queue.",
						CounterType = PerformanceCounterType.NumberOfItems32
					};
					col.Add(counterCreationData);

					// RateOfCountsPerSecond64 reports the change in the count between two samples
					// divided by the elapsed seconds.
					CounterCreationData counterCreationDataProcessed = new CounterCreationData
					{
						CounterName = COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND,
						CounterHelp = "The number of log entries processed per second.",
						CounterType = PerformanceCounterType.RateOfCountsPerSecond64
					};
					col.Add(counterCreationDataProcessed);

					// The category is registered with exactly the counters in col, so both must be
					// added before this call.
					PerformanceCounterCategory.Create(CATEGORY_NAME, "Performance counters belonging to the ELROVAN Diagnostics.", PerformanceCounterCategoryType.SingleInstance, col);
				}
			}
			catch (Exception exc)
			{
				// Failures are swallowed here, so the class still initializes without a category.
				ELROVANDiagnostics.TraceWarning("ELROVAN Diagnostics trace task: not able to create performance counter: {0}", exc);
			}
		}
	}
}
