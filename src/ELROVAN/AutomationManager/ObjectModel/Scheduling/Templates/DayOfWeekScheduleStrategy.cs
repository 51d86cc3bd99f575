using System;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Reschedules a time schedule entry to a scheduled day of week that will arrive next, starting from the current date.
    /// </summary>
    public class DayOfWeekScheduleStrategy : RescheduleStrategy
    {
        /// <summary>
        /// The days of week the schedule should occur.
        /// </summary>
        public string ScheduledDays { get; set; }

        /// <summary>
        /// The time of day the schedule should occur.
        /// </summary>
        private TimeSpan TimeOfDay { get; set; }

        /// <summary>
        /// Create the DayOfWeekScheduleStrategy with the required information.
        /// </summary>
        /// <param name="schedule">schedule entry</param>
        public DayOfWeekScheduleStrategy(RecurringSchedule schedule)
        {
            ScheduledDays = schedule.Period;
            TimeOfDay = schedule.Time;
        }

        /// <summary>
        /// Get the new date from this strategy.
        /// </summary>
        /// <param name="isFirst">flag to indicate if the schedule is the first time</param>
        /// <param name="currentDateTime">current date and time</param>
        /// <param name="previousScheduleDateTime">previous execution date and time</param>
        protected override DateTime GetNewScheduleDateTime(bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime)
        {
            DateTime reschedule = previousScheduleDateTime.TimeOfDay <= currentDateTime.TimeOfDay ? previousScheduleDateTime : previousScheduleDateTime.AddDays(1);
            if (!isFirst) reschedule = previousScheduleDateTime.AddDays(1);

            int count = 0;
            bool isScheduled = false;

            while (count < 7 && !isScheduled)
            {
                switch (reschedule.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Monday);
                        break;
                    case DayOfWeek.Tuesday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Tuesday);
                        break;
                    case DayOfWeek.Wednesday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Wednesday);
                        break;
                    case DayOfWeek.Thursday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Thursday);
                        break;
                    case DayOfWeek.Friday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Friday);
                        break;
                    case DayOfWeek.Saturday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Saturday);
                        break;
                    case DayOfWeek.Sunday:
                        isScheduled = ScheduledDays.Contains(EN_Day.Sunday);
                        break;
                }

                if (!isScheduled)
                {
                    reschedule = reschedule.AddDays(1);
                    count++;
                }
            }

            return new DateTime(reschedule.Year, reschedule.Month, reschedule.Day, TimeOfDay.Hours, TimeOfDay.Minutes, 0);
        }
    }
}
