using System;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>Kind of recurrence of a <see cref="RecurringSchedule"/>.</summary>
    public enum IntervalType
    {
        /// <summary>Every N periods (see <see cref="PeriodType"/>).</summary>
        Every,
        /// <summary>On the days of the week named in the period.</summary>
        DayOfWeek,
        /// <summary>On a day of the month (-1: the last day).</summary>
        DayOfMonth
    }

    /// <summary>Period of an <see cref="IntervalType.Every"/> schedule.</summary>
    public enum PeriodType
    {
        Minutes,
        Hours,
        Days,
        Weeks,
        Months
    }

    /// <summary>Day names used in the period of a day-of-week schedule.</summary>
    public static class EN_Day
    {
        public const string Monday = "Mon";
        public const string Tuesday = "Tue";
        public const string Wednesday = "Wed";
        public const string Thursday = "Thu";
        public const string Friday = "Fri";
        public const string Saturday = "Sat";
        public const string Sunday = "Sun";
    }

    /// <summary>Periods whose first run starts at the effective date and time as they are.</summary>
    public static class TimeUnits
    {
        public const string APPLY_UPDATES_LEAD_TIME_PERIOD = "Minutes";
        public const string ADD_TIME_PERIOD_DAYS = "Hours";
    }

    /// <summary>
    /// A template of a master job: what runs, when, on whom and invoked by whom.
    /// </summary>
    public interface IJobTemplate
    {
        Guid MasterJobId { get; }
        string Description { get; set; }
        JobInvoker Invoker { get; }
        WhatSettings What { get; }
        WhenSettings When { get; }
        WhoSettings Who { get; }
        MasterJobFlags Flags { get; }
        bool Scheduled { get; set; }
        int Timeout { get; }
        bool ScheduleInParallel { get; }
        Guid? RecurringMasterJobId { get; }
        Guid? RunbookMasterJobId { get; }
        bool SelectOneAgent { get; }

        void ToXml(XmlNode jobTemplateNode);
    }
}
