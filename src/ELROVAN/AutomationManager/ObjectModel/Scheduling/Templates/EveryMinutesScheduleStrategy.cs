using System;
using ELROVAN.AutomationManager.DataAccess.Time;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Based on a RecurringSchedule template, this strategy will execute every X minutes.
    /// </summary>
    public class EveryMinutesScheduleStrategy : RescheduleStrategy
    {
        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        private int Interval { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EveryMinutesScheduleStrategy"/> class.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public EveryMinutesScheduleStrategy( RecurringSchedule schedule )
        {
            this.Interval = schedule.Interval;
        }

        /// <summary>
        /// Gets the new Schedule date time.
        /// </summary>
        /// <param name="isFirst">if set to <c>true</c> [is first].</param>
        /// <param name="currentDateTime">The current date time.</param>
        /// <param name="previousScheduleDateTime">The previous Schedule date time.</param>
        /// <returns></returns>
        protected override DateTime GetNewScheduleDateTime( bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime )
        {
            DateTime dateTime;

            if ( !isFirst )
            {
                TimeSpan timeSpan = currentDateTime.Subtract( previousScheduleDateTime );

                if ( timeSpan.TotalMinutes > this.Interval )
                {
                    int minutesInTimeSpan;
                    int integerQuotient = Math.DivRem( Convert.ToInt32( timeSpan.TotalMinutes ), this.Interval, out minutesInTimeSpan );
                    if ( integerQuotient > 0 )
                        dateTime = previousScheduleDateTime.AddMinutes( integerQuotient * this.Interval );
                    else
                        dateTime = previousScheduleDateTime.AddMinutes( this.Interval );
                }
                else
                    dateTime = previousScheduleDateTime.AddMinutes( this.Interval );
            }
            else
                dateTime = previousScheduleDateTime;

            return dateTime;
        }
    }
}
