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
    }
}
