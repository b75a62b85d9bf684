/*
 * Tests Schedule.ShouldRun for hourly, weekly and monthly schedules and for the RunNow flag. Each
 * test passes a past time, which it treats as the last run, and every time is built from
 * DateTime.UtcNow, so the results follow the current UTC day.
 */
using System;
using ESObjects;
using Xunit;

namespace Backend.Tests.ESObjects
{
    public class ScheduleTests
    {
        /// <summary>
        /// Every Month value except None, so a monthly schedule is due whatever the current month
        /// is.
        /// </summary>
        private static readonly Schedule.Month[] AllMonths =
            (Schedule.Month[])Array.FindAll((Schedule.Month[])Enum.GetValues(typeof(Schedule.Month)), m => m != Schedule.Month.None);

        [Fact]
        public void HourlyIsDueOnceItsHoursHavePassed()
        {
            var schedule = new Schedule();
            // Starts a day ago and repeats every 2 hours: a last run 3 hours ago is due, one an
            // hour ago is not.
            schedule.SetScheduleHourly(DateTime.UtcNow.AddDays(-1), 2);
            Assert.True(schedule.ShouldRun(DateTime.UtcNow.AddHours(-3)));
            Assert.False(schedule.ShouldRun(DateTime.UtcNow.AddHours(-1)));
        }

        [Fact]
        public void NotDueBeforeItsStart()
        {
            var schedule = new Schedule();
            schedule.SetScheduleHourly(DateTime.UtcNow.AddDays(1), 1);
            // A start tomorrow keeps it from running even after 2 days without a run; RunNow then
            // overrides both the start and the recent run.
            Assert.False(schedule.ShouldRun(DateTime.UtcNow.AddDays(-2)));
            schedule.RunNow = true;
            Assert.True(schedule.ShouldRun(DateTime.UtcNow));
        }

        [Fact]
        public void WeeklyIsDueOnAListedDay()
        {
            // Parsed by name, so this relies on Schedule.DayOfWeek using the same names as
            // System.DayOfWeek.
            var today = (Schedule.DayOfWeek)Enum.Parse(typeof(Schedule.DayOfWeek), DateTime.UtcNow.DayOfWeek.ToString());
            var schedule = new Schedule();
            schedule.SetScheduleWeekly(DateTime.UtcNow.AddDays(-30), 1, new[] { today });
            // Today is listed: a last run 8 days ago is due, one 2 days ago is not.
            Assert.True(schedule.ShouldRun(DateTime.UtcNow.AddDays(-8)));
            Assert.False(schedule.ShouldRun(DateTime.UtcNow.AddDays(-2)));

            var tomorrow = (Schedule.DayOfWeek)Enum.Parse(typeof(Schedule.DayOfWeek), DateTime.UtcNow.AddDays(1).DayOfWeek.ToString());
            var otherDay = new Schedule();
            otherDay.SetScheduleWeekly(DateTime.UtcNow.AddDays(-30), 1, new[] { tomorrow });
            Assert.False(otherDay.ShouldRun(DateTime.UtcNow.AddDays(-8)));
        }

        [Fact]
        public void MonthlyIsDueOnTheListedDayOfTheMonth()
        {
            DateTime now = DateTime.UtcNow;
            // Any day of the month other than today's: 2 on the 1st, otherwise 1.
            int otherDay = now.Day == 1 ? 2 : 1;

            var due = new Schedule();
            due.SetScheduleMonthlyDays(now.AddDays(-60), AllMonths, new[] { now.Day });
            Assert.True(due.ShouldRun(now.AddDays(-2)));
            // A run an hour ago already covers today, so the schedule is not due again.
            Assert.False(due.ShouldRun(now.AddHours(-1)));

            var notDue = new Schedule();
            notDue.SetScheduleMonthlyDays(now.AddDays(-60), AllMonths, new[] { otherDay });
            Assert.False(notDue.ShouldRun(now.AddDays(-2)));
        }
    }
}
