/*
 * Tests how a recurring schedule computes its next run. The Schedule helper builds the schedule
 * XML with a fixed time of 10:30 and is also used by the job template tests. One theory runs each
 * reschedule strategy from a past run and checks that the result is not in the past, lies on the
 * strategy's grid and is the nearest such point. Two facts cover the UTC path, which needs the
 * test database, and the first run when there is no previous run.
 */
using System;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class ScheduleTests
    {
        /// <summary>
        /// Every schedule gets the time of day 10:30; the extra text is appended inside the
        /// Schedule element.
        /// </summary>
        internal static RecurringSchedule Schedule(string type, string period, int interval, bool isLocalTime, string extra = "")
        {
            var xml = XmlOperations.CreateDocument(
                $"<Schedule><Type>{type}</Type><Period>{period}</Period><Interval>{interval}</Interval><Time>10:30</Time>{extra}</Schedule>",
                XmlEncodingType.UTF_16);
            return new RecurringSchedule(xml, isLocalTime);
        }

        // Each strategy from a previous run 40 days ago: the next run is the first one not in the past, on the strategy's grid.
        [Theory]
        [InlineData("Every", "Minutes", 15)]
        [InlineData("Every", "Hours", 2)]
        [InlineData("Every", "Days", 3)]
        [InlineData("Every", "Weeks", 1)]
        [InlineData("Every", "Months", 1)]
        [InlineData("DayOfWeek", "Mon,Fri", 0)]
        [InlineData("DayOfMonth", "", 15)]
        [InlineData("DayOfMonth", "", -1)]
        public void NextRunOfEachStrategyIsTheFirstOnItsGridFromNow(string type, string period, int interval)
        {
            var schedule = Schedule(type, period, interval, true);
            // The previous run is day 10 of the month 40 days ago, at 10:30:00. For example, on 25
            // March this is 10 February 10:30, the day 10 fitting every month.
            var previous = new DateTime(DateTime.Now.AddDays(-40).Year, DateTime.Now.AddDays(-40).Month, 10, 10, 30, 0);
            // before and after bracket the call, so "not in the past" and "nearest" can be checked
            // against the clock on both sides.
            var before = DateTime.Now;
            var next = schedule.GetNextRecurringScheduleDate(previous).Value;
            var after = DateTime.Now;

            Assert.True(next >= before, $"{next} is in the past");
            var since = next - previous;
            switch (type + period)
            {
                case "EveryMinutes":
                    // previous has zero seconds, so a run on the 15-minute grid is a whole
                    // multiple of 15 minutes later; it must also come before the next grid point
                    // after now.
                    Assert.Equal(0, since.TotalMinutes % 15);
                    Assert.True(next < after.AddMinutes(15));
                    break;
                case "EveryHours":
                    Assert.Equal(0, since.TotalHours % 2);
                    Assert.True(next < after.AddHours(2));
                    break;
                case "EveryDays":
                case "EveryWeeks":
                    // Days and weeks share the check with steps of 3 and 7 days counted from the
                    // previous run.
                    Assert.Equal(0, since.TotalDays % (period == "Days" ? 3 : 7));
                    Assert.True(next < after.AddDays(period == "Days" ? 3 : 7));
                    break;
                case "EveryMonths":
                    // A monthly step from the 10th keeps the day of month at 10.
                    Assert.Equal(10, next.Day);
                    Assert.True(next < after.AddMonths(1));
                    break;
                case "DayOfWeekMon,Fri":
                    Assert.Contains(next.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Friday });
                    Assert.True(next < after.AddDays(7));
                    break;
                default:
                    // Interval 15 means day 15, and -1 means the last day of the month, whose
                    // length DaysInMonth gives for the month of the result.
                    Assert.Equal(interval == -1 ? DateTime.DaysInMonth(next.Year, next.Month) : interval, next.Day);
                    Assert.True(next < after.AddMonths(1).AddDays(1));
                    break;
            }
            // Minute and hour steps drift away from 10:30, so the time of day is only checked for
            // the other strategies.
            if (period != "Minutes" && period != "Hours")
                Assert.Equal(new TimeSpan(10, 30, 0), next.TimeOfDay);
        }

        // UTC schedules take the current time from the database server.
        [Fact]
        public void UtcScheduleRunsOnTheDatabaseServersClock()
        {
            // The database is only needed while the next run is computed.
            using (new TestDatabase())
            {
                var schedule = Schedule("Every", "Minutes", 10, false);
                // The five seconds of slack on both sides allow for a small gap between this
                // machine's clock and the database server's clock.
                var before = DateTime.UtcNow.AddSeconds(-5);
                // Starting three hours back forces many 10-minute steps before the result reaches
                // the present.
                var next = schedule.GetNextRecurringScheduleDate(before.AddHours(-3)).Value;

                Assert.True(next >= before && next < DateTime.UtcNow.AddMinutes(10).AddSeconds(5), next.ToString("o"));
            }
        }

        // Without a previous run the first run is the first time of day of the schedule that is not in the past.
        [Fact]
        public void FirstRunIsTheNextTimeOfDay()
        {
            var before = DateTime.Now;
            var next = Schedule("Every", "Days", 1, true).GetNextRecurringScheduleDate(null).Value;

            // The first run is today at 10:30 if that is still ahead, else tomorrow: at 09:00 it
            // is today 10:30, at 11:00 it is tomorrow 10:30.
            var today = before.Date + new TimeSpan(10, 30, 0);
            Assert.Equal(today >= before ? today : today.AddDays(1), next);
        }
    }
}
