// Stand-in for the Dynamics CRM server's organization service, which can't run here: not the real server.
// It keeps calendars in memory as weekly working hours and answers only what the plug-ins ask of it.
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELLAVEL.CRM.WorkTimeCalculator.Stubs
{
    /// <summary>
    /// In-memory organization service, and the factory that hands it out.
    /// </summary>
    public class OrganizationServiceStub : IOrganizationService, IOrganizationServiceFactory
    {
        private readonly Dictionary<Guid, (TimeSpan From, TimeSpan To, DayOfWeek[] Days)> _calendars = new Dictionary<Guid, (TimeSpan From, TimeSpan To, DayOfWeek[] Days)>();

        /// <summary>
        /// Add a calendar that is available from <paramref name="from"/> to <paramref name="to"/> (UTC) on each of the working days.
        /// </summary>
        /// <returns>The new calendar's id.</returns>
        public Guid AddCalendar(TimeSpan from, TimeSpan to, params DayOfWeek[] workingDays)
        {
            Guid calendarId = Guid.NewGuid();
            this._calendars[calendarId] = (from, to, workingDays);
            return calendarId;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return this;
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            if (entityName != "calendar" || !this._calendars.ContainsKey(id))
            {
                throw new InvalidPluginExecutionException(entityName + " With Id = " + id + " Does Not Exist");
            }

            return new Entity(entityName, id);
        }

        /// <summary>
        /// Expand a calendar: each day's working block from Start to End, clipped to [Start, End].
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            ExpandCalendarRequest expand = request as ExpandCalendarRequest;
            if (expand == null)
            {
                throw new NotSupportedException(request.RequestName);
            }

            var calendar = this._calendars[expand.CalendarId];
            List<TimeInfo> blocks = new List<TimeInfo>();
            for (DateTime day = expand.Start.Date; day < expand.End; day = day.AddDays(1))
            {
                DateTime start = day + calendar.From < expand.Start ? expand.Start : day + calendar.From;
                DateTime end = day + calendar.To > expand.End ? expand.End : day + calendar.To;
                if (calendar.Days.Contains(day.DayOfWeek) && start < end)
                {
                    blocks.Add(new TimeInfo { Start = start, End = end, TimeCode = TimeCode.Available });
                }
            }

            ExpandCalendarResponse response = new ExpandCalendarResponse();
            response.Results["result"] = blocks.ToArray();
            return response;
        }

        public Guid Create(Entity entity)
        {
            throw new NotSupportedException();
        }

        public void Update(Entity entity)
        {
            throw new NotSupportedException();
        }

        public void Delete(string entityName, Guid id)
        {
            throw new NotSupportedException();
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            throw new NotSupportedException();
        }
    }
}
