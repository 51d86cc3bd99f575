using System;
using ELROVAN.AutomationManager.DataAccess.Time;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Based on a RecurringSchedule template, this strategy will execute every X hours.
    /// </summary>
    public class EveryHoursScheduleStrategy : RescheduleStrategy
    {
        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        private int Interval { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EveryHoursScheduleStrategy"/> class.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public EveryHoursScheduleStrategy( RecurringSchedule schedule )
        {
            this.Interval = schedule.Interval;
        }

        /// <summary>
        /// Gets the new Schedule date time: the previous one plus the whole intervals of hours that have passed.
        /// </summary>
        protected override DateTime GetNewScheduleDateTime( bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime )
        {
            if ( isFirst )
                return previousScheduleDateTime;

            TimeSpan timeSpan = currentDateTime.Subtract( previousScheduleDateTime );
            int intervals = this.Interval > 0 ? ( int )( timeSpan.TotalHours / this.Interval ) : 0;

            return previousScheduleDateTime.AddHours( ( intervals > 0 ? intervals : 1 ) * this.Interval );
        }
    }
}
