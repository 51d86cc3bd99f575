/*
 * Builds SQL list fragments of numeric job status values, grouped by state: scheduled, active,
 * finished, not finished, and scheduled-or-active. Each builder walks every JobStatusType value,
 * keeps those its state check accepts, and passes the integers to FormatSql, which wraps them in
 * parentheses. The static constructor fills all five properties before any is first read, so later
 * reads return the stored strings.
 */
using System.Collections.Generic;

using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common
{
    public static class JobStatusHelper
    {
        /// <summary>
        /// The strings are fixed for the life of the AppDomain; nothing recomputes them after this
        /// runs.
        /// </summary>
        static JobStatusHelper()
        {
            ScheduledStateSql = GetScheduledStateSql();
            NotFinishedStateSql = GetNotFinishedStateSql();
            ActiveStateSql = GetActiveStateSql();
            FinishedStateSql = GetFinishedStateSql();
            ScheduledAndActiveStateSql = GetScheduledAndActiveStateSql();
        }

        public static string ScheduledStateSql { get; private set; }

        public static string ActiveStateSql { get; private set; }

        public static string FinishedStateSql { get; private set; }

        public static string NotFinishedStateSql { get; private set; }
        
        public static string ScheduledAndActiveStateSql { get; private set; }

        #region Sql Statements

        private static string GetScheduledStateSql()
        {
            var results = new List<int>();

            // Enum.GetValues returns values sorted by underlying value, so the list order is
            // stable from run to run.
            foreach (JobStatusType job in System.Enum.GetValues(typeof(JobStatusType)))
            {
                if (job.InScheduledState())
                {
                    results.Add((int)job);
                }
            }

            return FormatSql(results);
        }

        private static string GetActiveStateSql()
        {
            var results = new List<int>();

            foreach (JobStatusType job in System.Enum.GetValues(typeof(JobStatusType)))
            {
                if (job.InActiveState())
                {
                    results.Add((int)job);
                }
            }

            return FormatSql(results);
        }

        private static string GetScheduledAndActiveStateSql()
        {
            var results = new List<int>();

            foreach (JobStatusType job in System.Enum.GetValues(typeof(JobStatusType)))
            {
                if (job.InScheduledState() || job.InActiveState())
                {
                    results.Add((int)job);
                }
            }

            return FormatSql(results);
        }

        private static string GetNotFinishedStateSql()
        {
            var results = new List<int>();

            foreach (JobStatusType job in System.Enum.GetValues(typeof(JobStatusType)))
            {
                // Same condition as GetScheduledAndActiveStateSql with the operands swapped, so
                // both properties hold identical strings.
                if (job.InActiveState() || job.InScheduledState())
                {
                    results.Add((int)job);
                }
            }

            return FormatSql(results);
        }


        private static string GetFinishedStateSql()
        {
            var results = new List<int>();

            foreach (JobStatusType job in System.Enum.GetValues(typeof(JobStatusType)))
            {
                if (job.InFinishedState())
                {
                    results.Add((int)job);
                }
            }

            return FormatSql(results);
        }

        /// <summary>
        /// For statuses 1, 3 and 4 this yields "(1,3,4)", ready for an IN clause; an empty list
        /// gives an empty string rather than "()", which is not valid SQL.
        /// </summary>
        private static string FormatSql(IList<int> results)
        {
            if (results.Count > 0)
            {
                return string.Format("({0})", string.Join(",", results));
            }

            return string.Empty;
        }

        #endregion
    }
}
