using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using System;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace TELLAVEL.CRM.WorkTimeCalculator.Framework
{
    /// <summary>
    /// Base TELLAVEL CRM Plugin class that other CRM plugins can inherit from. Handles WCF service proxy and other heavy lifting.
    /// </summary>
    public class PluginBase : IPlugin
    {
        /// <summary>
        /// Execute the desired business logic after creating the service provider and execution context.
        /// </summary>
        /// <param name="serviceProvider"></param>
        public void Execute(IServiceProvider serviceProvider)
        {
            // A new context is built per call and resolves services only when first accessed, so a
            // plugin only pays for the ones it uses.
            TELLAVELPluginExecutionContext context = new TELLAVELPluginExecutionContext(serviceProvider);

            try
            {
                // Derived classes supply the logic because the base ExecutePlugin does nothing.
                // Exceptions reach the platform unchanged.
                ExecutePlugin(context);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Change this method in dervived plugins to perform appropriate business logic.
        /// </summary>
        /// <param name="context"></param>
        public virtual void ExecutePlugin(TELLAVELPluginExecutionContext context)
        {
            // Empty plugin business logic since base class doesn't specify any behavior.
        }
    }
}
