namespace GalvoMex
{
    using System;
    using System.Globalization;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Expands methods on DateTime instances
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification = "This class cannot be sealed because it is extended.")]
    public static class DateTimeExtensionMethods
    {
        /// <summary>
        /// Wraps a DateTime instance in a TimeOfDay wrapper class that is more suited for comparing times;
        /// TimeOfDay(System.DateTime(1,1,1).Time) == TimeOfDay(System.DateTime(2000,1,1).Time)
        /// </summary>
        public static TimeOfDay Time(this DateTime dateTime)
        {
            return TimeOfDay.FromDateTime(dateTime);
        }

        /// <summary>
        /// Gets a string representation that can be sorted alphabetically and still remain chronological
        /// </summary>
        public static string ToSortableString(this DateTime dateTime) { return dateTime.ToString("yyyy-MM-dd HH:mm:ss:FFF"); }

        /// <summary>
        /// Gets the week number.
        /// </summary>
        public static int ToWeekNumber(this DateTime date) { return date.ToWeekNumber(CultureInfo.CurrentCulture); }

        /// <summary>
        /// Gets the week number.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns></returns>
        public static int ToWeekNumber(this DateTime date, CultureInfo cultureInfo)
        {
            return cultureInfo.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Gets the year and week number.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int ToYearWeekNumber(this DateTime date) { return CombineYearWeek(date, date.ToWeekNumber()); }

        /// <summary>
        /// Gets the year and week number.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns></returns>
        public static int ToYearWeekNumber(this DateTime date, CultureInfo cultureInfo)
        {
            return CombineYearWeek(date, date.ToWeekNumber(cultureInfo));
        }

        private static int CombineYearWeek(DateTime date, int week)
        {
            int year = date.Year;
            if (week >= 52 && date.Month == 1)
            {
                year--;
            }
            else if (week == 1 && date.Month == 12)
            {
                year++;
            }

            return year*100 + week;
        }
    }
}
