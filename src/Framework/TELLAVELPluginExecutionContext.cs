using Microsoft.Xrm.Sdk;
using System;

namespace TELLAVEL.CRM.WorkTimeCalculator.Framework
{
    /// <summary>
    /// Custom TELLAVEL CRM Plugin Execution Context to retrieve and make available all necesary involved objects through lazy loading.
    /// </summary>
    public sealed class TELLAVELPluginExecutionContext
    {
        /// <summary>
        /// Set once in the constructor. The other three fields are filled on first property access
        /// and reused afterwards.
        /// </summary>
        private IServiceProvider _serviceProvider;
        private IPluginExecutionContext _pluginExecutionContext;
        private ITracingService _tracingService;
        private IOrganizationService _orgService;

        /// <summary>
        /// Get the plugin execution context object.
        /// </summary>
        public IPluginExecutionContext PluginExecutionContext
        {
            get
            {
                if (this._pluginExecutionContext == null)
                {
                    // Cached after the first call. A null result stays null, so the provider is
                    // asked again on the next access.
                    this._pluginExecutionContext = (IPluginExecutionContext)this._serviceProvider.GetService(typeof(IPluginExecutionContext));
                }
                return _pluginExecutionContext;
            }
        }

        /// <summary>
        /// Get the tracing servicefor exceptions and plugin tracing.
        /// </summary>
        public ITracingService TracingService
        {
            get
            {
                if (this._tracingService == null)
                {
                    this._tracingService = (ITracingService)this._serviceProvider.GetService(typeof(ITracingService));
                }
                return _tracingService;
            }
        }

        /// <summary>
        /// Get the Organization web service for making WCF calls.
        /// </summary>
        public IOrganizationService OrganizationService
        {
            get
            {
                if (this._orgService == null)
                {
                    IOrganizationServiceFactory orgServiceFactory = (IOrganizationServiceFactory)this._serviceProvider.GetService(typeof(IOrganizationServiceFactory));

                    // Calls through this service run under the identity of the user who triggered
                    // the plugin.
                    this._orgService = orgServiceFactory.CreateOrganizationService(this.PluginExecutionContext.UserId);
                }

                return _orgService;
            }
        }

        /// <summary>
        /// Get the entity being processed by the plugin.
        /// </summary>
        public Entity TargetEntity
        {
            get
            {
                // Returns null when Target is absent or is not an Entity, so callers must check.
                if (this.PluginExecutionContext.InputParameters.Contains("Target") && this.PluginExecutionContext.InputParameters["Target"] is Entity)
                {
                    // The field is already filled by the property access in the condition above.
                    return (Entity)this._pluginExecutionContext.InputParameters["Target"];
                }

                return null;
            }
        }

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="serviceProvider"></param>
        public TELLAVELPluginExecutionContext(IServiceProvider serviceProvider)
        {
            // Fails early, since every lazy property depends on the provider.
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider", "A valid IServiceProvider is required to create an instance of Taldeto.Crm.Plugins.Framework.TELLAVELPluginExecutionContext");
            }

            this._serviceProvider = serviceProvider;
        }
    }
}
