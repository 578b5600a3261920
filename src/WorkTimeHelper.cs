/*
 * Adds a duration of working time to a start moment by walking a calendar's available time.
 * CalculateWorkTime checks its inputs, converts the duration to seconds and calls
 * AddWorkTimeWithinWeek repeatedly. Each call expands the calendar over the seven days from its
 * start and consumes available segments in start order. It returns the new start and, through its
 * ref argument, the seconds still owed.
 */
using System;
using TELLAVEL.CRM.WorkTimeCalculator.Framework;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.Linq;
using Microsoft.Xrm.Sdk;

namespace TELLAVEL.CRM.WorkTimeCalculator
{
    internal class WorkTimeHelper
    {
        internal static DateTime CalculateWorkTime(TELLAVELPluginExecutionContext context, Guid calendarId, DateTime startTime, int hours, int minutes, int seconds)
        {
            if (context == null)
            {
                throw new ArgumentException("Must supply TELLAVELPluginExecutionContext.", "context");
            }

            if (calendarId == Guid.Empty)
            {
                throw new ArgumentException("Must supply a valid calendar id.", "calendarId");
            }

            Entity calendar = context.OrganizationService.Retrieve("calendar", calendarId, new ColumnSet(true));
            // A zero or negative total skips the loop, so the start time comes back unchanged.
            double totalSecondsLeft = (hours * 60 * 60) + (minutes * 60) + seconds;

            DateTime start = startTime;

            while (totalSecondsLeft > 0)
            {
                start = AddWorkTimeWithinWeek(context, calendarId, start, ref totalSecondsLeft);
            }

            return start;
        }

        private static DateTime AddWorkTimeWithinWeek(TELLAVELPluginExecutionContext context, Guid calendarId, DateTime startTime, ref double secondsLeft)
        {
            ExpandCalendarRequest req = new ExpandCalendarRequest
            {
                CalendarId = calendarId,
                Start = startTime,
                End = startTime.AddDays(7)
            };

            ExpandCalendarResponse response = context.OrganizationService.Execute(req) as ExpandCalendarResponse;
            var timeInfoArr = response.result;
            if (timeInfoArr.Count() > 0)
            {
                var timeInfoList = timeInfoArr.OrderBy(timeInfo => timeInfo.Start.Value).ToList();
                foreach (TimeInfo timeInfo in timeInfoList)
                {
                    if (timeInfo.TimeCode == TimeCode.Available && timeInfo.End.Value > startTime)
                    {
                        DateTime sTime = startTime < timeInfo.Start.Value ? timeInfo.Start.Value : startTime;
                        double timeInfoDiff = timeInfo.End.Value.Subtract(sTime).TotalSeconds;

                        // Example: starting at 08:00 with 10 hours (36000 s) and daily segments
                        // from 09:00 to 17:00, the first segment yields 28800 s, which leaves
                        // 7200; the next day's segment covers that, ending at 11:00.
                        if (timeInfoDiff >= secondsLeft)
                        {
                            DateTime endTime = sTime.AddSeconds(secondsLeft);
                            // This leaves secondsLeft at zero or below, which ends the loop in
                            // CalculateWorkTime.
                            secondsLeft = secondsLeft - timeInfoDiff;
                            return endTime;
                        }
                        else if (timeInfoDiff < secondsLeft)
                        {
                            secondsLeft = secondsLeft - timeInfoDiff;
                        }
                    }
                }
            }
            else
            {
                throw new InvalidPluginExecutionException("Calendar has no working time between " + req.Start + " and " + req.End + ".");
            }
            // When the week's available time falls short, the next call resumes from the window's
            // end with the remaining seconds.
            return req.End;
        }
    }
}
