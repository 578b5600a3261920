/*
 * Checks both plug-ins against one weekday 09:00–17:00 UTC calendar, held by an in-memory service
 * that xUnit builds afresh for each test through the constructor. Create imitates the server's
 * create step: it puts a target into a new context and runs WorkTimePreCreate, whose results are
 * then read back from that same target. The action test reads its result from OutputParameters
 * instead. Every expected timestamp counts only working hours, skipping nights and weekends.
 */
using Microsoft.Xrm.Sdk;
using System;
using TELLAVEL.CRM.WorkTimeCalculator.Stubs;
using Xunit;

namespace TELLAVEL.CRM.WorkTimeCalculator.Tests
{
    /// <summary>
    /// Runs the plug-ins as the server does, on a Monday–Friday 09:00–17:00 UTC calendar. 2026-12-14 is a Monday.
    /// </summary>
    public class WorkTimeTests
    {
        private readonly OrganizationServiceStub _service = new OrganizationServiceStub();
        private readonly Guid _calendarId;

        public WorkTimeTests()
        {
            this._calendarId = this._service.AddCalendar(new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0), DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday);
        }

        /// <summary>
        /// Year and month are fixed, so the day alone picks the weekday: 14 is a Monday, 18 a
        /// Friday and 21 the next Monday.
        /// </summary>
        private static DateTime Utc(int day, int hour, int minute = 0)
        {
            return new DateTime(2026, 12, day, hour, minute, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// A null argument leaves the attribute off entirely instead of storing null, which is how
        /// the refusal test builds records without a calendar or a start.
        /// </summary>
        private Entity Target(string calendarId, DateTime? start)
        {
            Entity target = new Entity("tellavel_worktime");
            if (calendarId != null)
            {
                target["tellavel_calendarid"] = calendarId;
            }

            if (start != null)
            {
                target["tellavel_starttimestamp"] = start;
            }

            return target;
        }

        /// <summary>
        /// The parameter is typed object so that the refusal test can pass null as the Target.
        /// </summary>
        private void Create(object target)
        {
            PluginExecutionContextStub context = new PluginExecutionContextStub(this._service);
            context.InputParameters["Target"] = target;
            new WorkTimePreCreate().Execute(context);
        }

        [Fact]
        public void PreCreateSetsWorkTimestampAndNameOverNightsAndWeekend()
        {
            // The start is Friday 16:00, so one hour is used up by 17:00, the weekend is skipped,
            // and the last two hours run from Monday 09:00 to 11:00.
            Entity target = this.Target(this._calendarId.ToString(), Utc(18, 16));
            target["tellavel_hours"] = 3;
            target["tellavel_minutes"] = 0;
            target["tellavel_seconds"] = 0;

            this.Create(target);

            Assert.Equal(Utc(21, 11), target["tellavel_worktimestamp"]);
            // The expected name uses DateTime's current-culture text, so this expectation follows
            // the machine's date format.
            Assert.Equal("Work Time - " + Utc(21, 11) + "-Utc", target["tellavel_name"]);
        }

        [Fact]
        public void ActionSetsWorkTimestamp()
        {
            PluginExecutionContextStub context = new PluginExecutionContextStub(this._service);
            context.InputParameters["Calendar"] = new EntityReference("calendar", this._calendarId);
            // Wednesday 06:00 is before opening, so counting starts at 09:00 and 1:30:15 later
            // ends at 10:30:15.
            context.InputParameters["StartTimestamp"] = Utc(16, 6);
            context.InputParameters["Hours"] = 1;
            context.InputParameters["Minutes"] = 30;
            context.InputParameters["Seconds"] = 15;

            new CalculateWorkingTimePostCreate().Execute(context);

            Assert.Equal(Utc(16, 10, 30).AddSeconds(15), context.OutputParameters["WorkTimestamp"]);
        }

        [Fact]
        public void DurationRunsPastTheSevenDayWindow()
        {
            // Fifty hours are five 8-hour days (Monday 14 to Friday 18) plus Monday 21, which
            // makes 48, leaving 2 hours on Tuesday 22 that end at 11:00 after a second weekend.
            Entity target = this.Target(this._calendarId.ToString(), Utc(14, 9));
            target["tellavel_hours"] = 50;

            this.Create(target);

            Assert.Equal(Utc(22, 11), target["tellavel_worktimestamp"]);
        }

        [Fact]
        public void MissingHoursMinutesAndSecondsCountAsZero()
        {
            // Only minutes are set: 90 minutes from Wednesday 10:00 ends at 11:30.
            Entity target = this.Target(this._calendarId.ToString(), Utc(16, 10));
            target["tellavel_minutes"] = 90;

            this.Create(target);

            Assert.Equal(Utc(16, 11, 30), target["tellavel_worktimestamp"]);
        }

        [Fact]
        public void RefusesRecordsItCannotCalculate()
        {
            // In order: no target at all, an entity of the wrong type, no calendar id, no start,
            // and a calendar id the stub does not know, whose Retrieve throws.
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(null));
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(new Entity("account")));
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(this.Target(null, Utc(16, 10))));
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(this.Target(this._calendarId.ToString(), null)));
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(this.Target(Guid.NewGuid().ToString(), Utc(16, 10))));
            Assert.Throws<ArgumentException>(() => this.Create(this.Target(Guid.Empty.ToString(), Utc(16, 10))));

            // A calendar with no working days expands to no blocks, so even one hour can never be
            // reached.
            Entity noWorkingDays = this.Target(this._service.AddCalendar(new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0)).ToString(), Utc(16, 10));
            noWorkingDays["tellavel_hours"] = 1;
            Assert.Throws<InvalidPluginExecutionException>(() => this.Create(noWorkingDays));
        }
    }
}
