using System;
using ELROVAN.AutomationManager.DataAccess.Time;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Based on a RecurringSchedule template, this strategy will execute every X days.
    /// </summary>
    public class EveryDaysScheduleStrategy : RescheduleStrategy
    {
        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        private int Interval { get; set; }

        /// <summary>
        /// Gets or sets the time of day.
        /// </summary>
        /// <value>The time of day.</value>
        private TimeSpan TimeOfDay { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EveryDaysScheduleStrategy"/> class.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public EveryDaysScheduleStrategy( RecurringSchedule schedule )
        {
            this.Interval = schedule.Interval;
            this.TimeOfDay = schedule.Time;
        }

        /// <summary>
        /// Gets the new Schedule date time: the previous date plus the interval in days, at the time of day.
        /// </summary>
        protected override DateTime GetNewScheduleDateTime( bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime )
        {
            var newDate = isFirst ? previousScheduleDateTime : previousScheduleDateTime.AddDays( this.Interval );
            return new DateTime( newDate.Year, newDate.Month, newDate.Day, this.TimeOfDay.Hours, this.TimeOfDay.Minutes, 0 );
        }
    }
}
