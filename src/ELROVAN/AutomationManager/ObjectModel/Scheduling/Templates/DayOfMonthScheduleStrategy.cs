using System;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Reschedules the schedule to the next day of a month.
    /// If the interval is specified as -1, then it reschedules it to the last day of the month.
    /// Otherwise it uses the day value in the interval to reschedule it.
    /// </summary>
    public class DayOfMonthScheduleStrategy : RescheduleStrategy
    {
        /// <summary>
        /// Indicates the Lst Day of the month to reschedule.
        /// </summary>
        private const int LAST_DAY_OF_MONTH = -1;

        /// <summary>
        /// The day of the month to schedule.
        /// </summary>
        private int Day { get; set; }

        /// <summary>
        /// The time of day to schedule.
        /// </summary>
        private TimeSpan TimeOfDay { get; set; }

        /// <summary>
        /// Create the DayOfMonthScheduleStrategy.
        /// </summary>
        /// <param name="schedule">schedule entry</param>
        public DayOfMonthScheduleStrategy(RecurringSchedule schedule)
        {
            Day = schedule.Interval;
            TimeOfDay = schedule.Time;
        }

        /// <summary>
        /// Get the new date from this strategy.
        /// </summary>
        /// <param name="isFirst">flag to indicate if the schedule is the first time</param>
        /// <param name="currentDateTime">current date and time</param>
        /// <param name="previousScheduleDateTime">previous execution date and time</param>
        /// <returns>new date and time</returns>
        protected override DateTime GetNewScheduleDateTime(bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime)
        {
            int origianlYear = previousScheduleDateTime.Year;
            int origianlMonth = previousScheduleDateTime.Month;
            int originalDay = previousScheduleDateTime.Day;

            DateTime currentDate = new DateTime(origianlYear, origianlMonth, originalDay);

            DateTime reschedule = currentDate.AddDays(-1);
            DateTime firstDayOfCurrentMonth;
            DateTime nextMonth;

            while (reschedule < currentDate)
            {
                if (isFirst == false)
                {
                    firstDayOfCurrentMonth = new DateTime(previousScheduleDateTime.Year, previousScheduleDateTime.Month, 1);
                    nextMonth = firstDayOfCurrentMonth.AddMonths(2);
                    reschedule = nextMonth.AddDays(-1);
                }
                else
                {
                    firstDayOfCurrentMonth = new DateTime(previousScheduleDateTime.Year, previousScheduleDateTime.Month, 1);
                    nextMonth = firstDayOfCurrentMonth.AddMonths(1);
                    reschedule = nextMonth.AddDays(-1);
                }

                if (Day.Equals(LAST_DAY_OF_MONTH) == false)
                {
                    while (Day > reschedule.Day)
                    {
                        nextMonth = new DateTime(reschedule.Year, reschedule.Month, 1);
                        nextMonth = nextMonth.AddMonths(2);
                        reschedule = nextMonth.AddDays(-1);
                    }

                    reschedule = new DateTime(reschedule.Year, reschedule.Month, Day);
                }

                isFirst = false;

                reschedule = new DateTime(reschedule.Year, reschedule.Month, reschedule.Day);
            }

            return new DateTime(reschedule.Year, reschedule.Month, reschedule.Day, TimeOfDay.Hours, TimeOfDay.Minutes, 0);
        }
    }
}
