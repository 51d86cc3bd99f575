/*
 * Represents a clock time from hour down to millisecond, held in a DateTime whose date part is the
 * local current date at construction. The constructors check each field, and the shorter ones pass
 * zeros for the fields they omit. Now, UtcNow and FromDateTime copy only the time fields of a
 * DateTime into that form, and formatting defers to the stored DateTime.
 */
using System;

namespace GalvoMex
{
    public struct TimeOfDay
    {
        /// <summary>
        /// Only the time fields of this value are read back; its date is whatever day the
        /// constructor ran on.
        /// </summary>
        DateTime _time;
        public static readonly TimeOfDay MaxValue;
        public static readonly TimeOfDay MinValue;

        static TimeOfDay()
        {
            // The static constructor builds both bounds through the checking constructor, so the
            // largest value is 23:59:59.999.
            MaxValue = new TimeOfDay(23, 59, 59, 999);
            MinValue = new TimeOfDay(0, 0, 0, 0);
        }

        public TimeOfDay(int hour, int minute) : this(hour, minute, 0)
        {
        }

        public TimeOfDay(int hour, int minute, int second) : this(hour, minute, second, 0)
        {
        }

        public TimeOfDay(int hour, int minute, int second, int millisecond)
        {
            if (hour < 0 || hour > 23)
                throw new ArgumentOutOfRangeException("hour");
            if (minute < 0 || minute > 59)
                throw new ArgumentOutOfRangeException("minute");
            if (second < 0 || second > 59)
                throw new ArgumentOutOfRangeException("second");
            if (millisecond < 0 || millisecond > 999)
                throw new ArgumentOutOfRangeException("millisecond");

            // Today's local date only serves as a carrier so DateTime can hold the time; a
            // default-constructed struct holds DateTime.MinValue instead, which reads as
            // 00:00:00.000.
            var now = DateTime.Now;
            _time = new DateTime(now.Year, now.Month, now.Day, hour, minute, second, millisecond);
        }

        public int Hour
        {
            get { return _time.Hour; }
        }

        public int Minute
        {
            get { return _time.Minute; }
        }

        public int Second
        {
            get { return _time.Second; }
        }

        public int Millisecond
        {
            get { return _time.Millisecond; }
        }

        public static TimeOfDay Now
        {
            get { return FromDateTime(DateTime.Now); }
        }

        public static TimeOfDay UtcNow
        {
            // Takes the UTC clock fields but stores them on the local date, so 22:30 UTC reads
            // back as Hour 22, Minute 30.
            get { return FromDateTime(DateTime.UtcNow); }
        }

        public static TimeOfDay FromDateTime(DateTime dateTime)
        {
            return new TimeOfDay(dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        public string ToString(string format)
        {
            return _time.ToString(format);
        }

        public override string ToString()
        {
            // The short time pattern drops seconds and milliseconds, so 14:05:30.250 prints as
            // 14:05 in the current culture's layout.
            return _time.ToShortTimeString();
        }
    }
}
