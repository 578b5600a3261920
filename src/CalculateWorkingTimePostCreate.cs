/*
 * Reads a calendar reference, a start timestamp and an hours, minutes and seconds duration from
 * the request's input parameters, then returns under WorkTimestamp the moment at which that much
 * available calendar time ends.
 */
using TELLAVEL.CRM.WorkTimeCalculator.Framework;
using System;

namespace TELLAVEL.CRM.WorkTimeCalculator
{
    public class CalculateWorkingTimePostCreate : PluginBase
    {
        public override void ExecutePlugin(TELLAVELPluginExecutionContext context)
        {
            Guid calendarId = (context.PluginExecutionContext.InputParameters["Calendar"] as Microsoft.Xrm.Sdk.EntityReference).Id;
            // Each value is cast with as and then unwrapped, so a parameter of another type
            // becomes null and Value throws.
            DateTime startTime = (context.PluginExecutionContext.InputParameters["StartTimestamp"] as DateTime?).Value;
            int hours = (context.PluginExecutionContext.InputParameters["Hours"] as int?).Value;
            int minutes = (context.PluginExecutionContext.InputParameters["Minutes"] as int?).Value;
            int seconds = (context.PluginExecutionContext.InputParameters["Seconds"] as int?).Value;

            DateTime workTime = WorkTimeHelper.CalculateWorkTime(context, calendarId, startTime, hours, minutes, seconds);

            context.PluginExecutionContext.OutputParameters["WorkTimestamp"] = workTime;
        }
    }
}
