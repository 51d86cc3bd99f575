/*
 * Represents a time-of-day range with inclusive bounds and answers whether a time lies within it
 * and how much of the range remains. The parameterless constructor leaves both bounds at zero,
 * which IsValid rejects.
 */
using System;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public class TimePeriod
    {
        public TimeSpan From { get; private set; }

        public TimeSpan Until { get; private set; }

        public TimePeriod()
        {
        }

        public TimePeriod(TimeSpan from, TimeSpan until)
        {
            From = from;
            Until = until;
        }

        public bool IsValid
        {
            // From must be strictly earlier, so a range crossing midnight, such as 22:00 to 02:00,
            // is invalid and never matches.
            get { return From < Until; }
        }

        public bool IsTimeInPeriod(TimeSpan timeSpan)
        {
            if (IsValid &&
                timeSpan >= From &&
                timeSpan <= Until)
            {
                return true;
            }

            return false;
        }
        
        public TimeSpan GetTimeLeft(TimeSpan timeSpan)
        {
            if (!IsTimeInPeriod(timeSpan))
            {
                return TimeSpan.Zero;
            }

            // Example: From 08:00, Until 17:00, at 16:30 gives 00:30; at exactly 17:00 it gives
            // zero.
            return (Until - timeSpan);
        }
    }
}
