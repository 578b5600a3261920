// Stand-in for the Dynamics CRM server's plug-in execution context and service provider: not the real server.
using Microsoft.Xrm.Sdk;
using System;

namespace TELLAVEL.CRM.WorkTimeCalculator.Stubs
{
    /// <summary>
    /// The execution context of one plug-in call, and the service provider that the plug-in is handed.
    /// </summary>
    public class PluginExecutionContextStub : IPluginExecutionContext, IServiceProvider
    {
        private readonly IOrganizationServiceFactory _serviceFactory;

        public PluginExecutionContextStub(IOrganizationServiceFactory serviceFactory)
        {
            this._serviceFactory = serviceFactory;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext))
            {
                return this;
            }

            // Any other service type gives null here, including ITracingService, which the real
            // server's provider hands to plug-ins.
            return serviceType == typeof(IOrganizationServiceFactory) ? this._serviceFactory : null;
        }

        public ParameterCollection InputParameters { get; set; } = new ParameterCollection();
        public ParameterCollection OutputParameters { get; set; } = new ParameterCollection();
        public Guid UserId { get; set; }

        public int Stage { get; set; }
        public IPluginExecutionContext ParentContext { get; set; }
        public int Mode { get; set; }
        public int IsolationMode { get; set; }
        public int Depth { get; set; }
        public string MessageName { get; set; }
        public string PrimaryEntityName { get; set; }
        public Guid? RequestId { get; set; }
        public string SecondaryEntityName { get; set; }
        /// <summary>
        /// SharedVariables starts null in this stub, whereas the real server always supplies a
        /// collection.
        /// </summary>
        public ParameterCollection SharedVariables { get; set; }
        public Guid InitiatingUserId { get; set; }
        public Guid BusinessUnitId { get; set; }
        public Guid OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public Guid PrimaryEntityId { get; set; }
        public EntityImageCollection PreEntityImages { get; set; }
        public EntityImageCollection PostEntityImages { get; set; }
        public EntityReference OwningExtension { get; set; }
        public Guid CorrelationId { get; set; }
        public bool IsExecutingOffline { get; set; }
        public bool IsOfflinePlayback { get; set; }
        public bool IsInTransaction { get; set; }
        public Guid OperationId { get; set; }
        public DateTime OperationCreatedOn { get; set; }
    }
}
