/*
 * Runs both plug-ins once from the command line against an in-memory calendar service and prints
 * what each one computes. The arguments are a start timestamp and a duration split into hours,
 * minutes and seconds. The program first builds a tellavel_worktime record for WorkTimePreCreate,
 * as a create would. It then passes the same calendar, start and duration as action parameters to
 * CalculateWorkingTimePostCreate, so the two printed timestamps can be compared. A plug-in refusal
 * is printed as its message.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Globalization;
using TELLAVEL.CRM.WorkTimeCalculator.Stubs;

namespace TELLAVEL.CRM.WorkTimeCalculator.Example
{
    /// <summary>
    /// Does the CRM server's part: one Monday–Friday 09:00–17:00 UTC calendar on the stand-in, then both plug-ins through Execute(IServiceProvider).
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: START(ISO 8601, or \"\") HOURS MINUTES SECONDS");
                return;
            }

            OrganizationServiceStub service = new OrganizationServiceStub();
            Guid calendarId = service.AddCalendar(new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0), DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday);
            // Non-numeric arguments throw from int.Parse before any plug-in runs, and the catch
            // below does not handle that exception.
            int hours = int.Parse(args[1]);
            int minutes = int.Parse(args[2]);
            int seconds = int.Parse(args[3]);

            Entity target = new Entity("tellavel_worktime");
            // The record holds the calendar id as text, and the action below gets it as an
            // EntityReference instead.
            target["tellavel_calendarid"] = calendarId.ToString();
            target["tellavel_hours"] = hours;
            target["tellavel_minutes"] = minutes;
            target["tellavel_seconds"] = seconds;
            // An empty first argument leaves the start off the record, which WorkTimePreCreate
            // refuses (see the tests), so the run prints that message and never reaches the
            // action.
            if (args[0] != "")
            {
                // AssumeUniversal reads a start with no offset as UTC, and AdjustToUniversal
                // converts one that has an offset, so the value always matches the UTC calendar;
                // for example, 2026-12-18T18:00+02:00 becomes 16:00 UTC.
                target["tellavel_starttimestamp"] = DateTime.Parse(args[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            PluginExecutionContextStub createContext = new PluginExecutionContextStub(service);
            createContext.InputParameters["Target"] = target;
            try
            {
                new WorkTimePreCreate().Execute(createContext);
                // WorkTimePreCreate writes its results into the same target entity, so they are
                // read back from it.
                Console.WriteLine("WorkTimePreCreate: tellavel_worktimestamp " + ((DateTime)target["tellavel_worktimestamp"]).ToString("u") + ", tellavel_name " + target["tellavel_name"]);

                PluginExecutionContextStub actionContext = new PluginExecutionContextStub(service);
                actionContext.InputParameters["Calendar"] = new EntityReference("calendar", calendarId);
                actionContext.InputParameters["StartTimestamp"] = target["tellavel_starttimestamp"];
                actionContext.InputParameters["Hours"] = hours;
                actionContext.InputParameters["Minutes"] = minutes;
                actionContext.InputParameters["Seconds"] = seconds;
                new CalculateWorkingTimePostCreate().Execute(actionContext);
                Console.WriteLine("CalculateWorkingTimePostCreate: WorkTimestamp " + ((DateTime)actionContext.OutputParameters["WorkTimestamp"]).ToString("u"));
            }
            catch (InvalidPluginExecutionException e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
