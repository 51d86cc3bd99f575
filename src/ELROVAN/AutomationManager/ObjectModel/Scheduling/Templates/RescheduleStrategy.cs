using System;
using ELROVAN.AutomationManager.DataAccess.Time;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Base class for recurrence calculation strategies.
    /// </summary>
    public abstract class RescheduleStrategy
    {
        /// <summary>
        /// Gets the next recurring schedule date based on the strategy
        /// </summary>
        /// <param name="previousScheduleDateTime">The previous occurence schedule</param>
        /// <param name="isLocalTime">Whether or not the dates should be interpreted as local time.</param>
        /// <param name="firstSchedule"></param>
        /// <returns>The next recurring schedule date</returns>
        public DateTime GetNextRecurringScheduleDate( DateTime previousScheduleDateTime, bool isLocalTime, bool firstSchedule )
        {
            DateTime currentDateTime = GetCurrentDateTime( isLocalTime );

            DateTime newScheduleDateTime = GetNewScheduleDateTime( firstSchedule, currentDateTime, previousScheduleDateTime );

            int k = 0;
            while ( newScheduleDateTime < currentDateTime )
            {
                // if the new Schedule is smaller than the current we need to reschedule again.
                // we get the new time.
                if ( k % 250 == 0 )
                    currentDateTime = GetCurrentDateTime( isLocalTime );

                newScheduleDateTime = GetNewScheduleDateTime( false, currentDateTime, previousScheduleDateTime );

                // As we got a new Schedule date we need to save it, else we would run into an infinite loop.
                if ( newScheduleDateTime < currentDateTime )
                    previousScheduleDateTime = newScheduleDateTime;

                k++;
            }

            return newScheduleDateTime;
        }

        /// <summary>
        /// Gets the current date time, given a desired time-reference to use.
        /// </summary>
        /// <param name="isLocalTime">If true, specifies that the local time the JobServer is operating in should be considered as the current datetime; otherwise, either the controller's central time or UTC time is assumed.</param>
        /// <returns>The most relevant current DateTime, based on the current configuration of objects in the running AutomationManager instance.</returns>
        public static DateTime GetCurrentDateTime( bool isLocalTime )
        {
            if ( isLocalTime )
                return DateTime.Now;

            DateTime dateTime;
            return TimeManager.TryGetCentralUtcDateTime( out dateTime ) ? dateTime : TimeManager.GetSystemUtcDateTime();
        }

        /// <summary>
        /// Creates a new RescheduleStrategy object for the time period defined in the RecurringSchedule property for the object.
        /// </summary>
        /// <param name="schedule">The RecurringSchedule document containing Recurrence information.</param>
        /// <returns></returns>
        public static RescheduleStrategy Create( RecurringSchedule schedule )
        {
            RescheduleStrategy strategy;

            switch ( schedule.IntervalType )
            {
                case IntervalType.Every:
                {
                    PeriodType period = schedule.Period.ToEnum<PeriodType>( true, PeriodType.Minutes, false );
                    switch ( period )
                    {
                        case PeriodType.Minutes:
                            strategy = new EveryMinutesScheduleStrategy( schedule );
                            break;
                        case PeriodType.Hours:
                            strategy = new EveryHoursScheduleStrategy( schedule );
                            break;
                        case PeriodType.Days:
                            strategy = new EveryDaysScheduleStrategy( schedule );
                            break;
                        case PeriodType.Weeks:
                            strategy = new EveryWeeksScheduleStrategy( schedule );
                            break;
                        case PeriodType.Months:
                            strategy = new EveryMonthsScheduleStrategy( schedule );
                            break;
                        default:
                            throw new ArgumentOutOfRangeException( nameof( schedule ), "The period is not supported." );
                    }
                    break;
                }
                case IntervalType.DayOfWeek:
                    strategy = new DayOfWeekScheduleStrategy( schedule );
                    break;
                case IntervalType.DayOfMonth:
                    strategy = new DayOfMonthScheduleStrategy( schedule );
                    break;
                default:
                    throw new ArgumentOutOfRangeException( nameof( schedule ), "The interval type is not supported." );
            }

            return strategy;
        }

        /// <summary>
        /// Gets the new Schedule date time.
        /// </summary>
        /// <param name="isFirst">if set to <c>true</c> [is first].</param>
        /// <param name="currentDateTime">The current date time.</param>
        /// <param name="previousScheduleDateTime">The previous Schedule date time.</param>
        /// <returns></returns>
        protected abstract DateTime GetNewScheduleDateTime( bool isFirst, DateTime currentDateTime, DateTime previousScheduleDateTime );
    }
}
