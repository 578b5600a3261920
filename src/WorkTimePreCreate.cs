/*
 * Fills in a tellavel_worktime target entity. It reads the entity's calendar id, start timestamp
 * and optional duration fields, then computes when that much working time ends. The result and a
 * generated name are written back onto the same entity.
 */
using TELLAVEL.CRM.WorkTimeCalculator.Framework;
using Microsoft.Xrm.Sdk;
using System;

namespace TELLAVEL.CRM.WorkTimeCalculator
{
    public class WorkTimePreCreate : PluginBase
    {
        public override void ExecutePlugin(TELLAVELPluginExecutionContext context)
        {
            if (context.TargetEntity == null || !context.TargetEntity.LogicalName.Equals("tellavel_worktime"))
            {
                throw new InvalidPluginExecutionException("Either target entity not present or plugin registered on incorrect entity");
            }

            Entity targetEntity = context.TargetEntity;

            if(!targetEntity.Contains("tellavel_calendarid") || !targetEntity.Contains("tellavel_starttimestamp"))
            {
                throw new InvalidPluginExecutionException("Must provide calendar id and start time to calculate work time.");
            }

            // The calendar id is parsed from the attribute's string form, so that form must parse
            // as a Guid.
            Guid calendarId = new Guid( targetEntity["tellavel_calendarid"].ToString() );
            DateTime startTime = (targetEntity["tellavel_starttimestamp"] as DateTime?).Value;
            // Missing hour, minute or second fields count as zero; a present field must hold an
            // int, or Value throws.
            int hours = targetEntity.Contains("tellavel_hours") ? (targetEntity["tellavel_hours"] as int?).Value : 0;
            int minutes = targetEntity.Contains("tellavel_minutes") ? (targetEntity["tellavel_minutes"] as int?).Value : 0;
            int seconds = targetEntity.Contains("tellavel_seconds") ? (targetEntity["tellavel_seconds"] as int?).Value : 0;

            DateTime workTime = WorkTimeHelper.CalculateWorkTime(context, calendarId, startTime, hours, minutes, seconds);

            targetEntity["tellavel_worktimestamp"] = workTime;
            // The name embeds the computed timestamp followed by its DateTimeKind.
            targetEntity["tellavel_name"] = "Work Time - " + workTime + "-" + workTime.Kind.ToString();

            targetEntity.EntityState = EntityState.Changed;
        }
    }
}
