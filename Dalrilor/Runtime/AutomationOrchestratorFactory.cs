using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalrilor.Primitives;
using Dalrilor.Runtime.UI;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Uses an injected list of <see cref="IAutomationOrchestrator"/> implementations to determine the right
    /// <see cref="IAutomationOrchestrator"/> to use for a given device.
    /// </summary>
    public class AutomationOrchestratorFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationOrchestratorFactory"/> class.
        /// </summary>
        /// <param name="orchestrators">
        /// A list of <see cref="IAutomationOrchestrator"/> implementations to choose from.
        /// </param>
        public AutomationOrchestratorFactory(IEnumerable<IAutomationOrchestrator> orchestrators)
        {
            if (orchestrators == null)
            {
                throw new ArgumentNullException(nameof(orchestrators));
            }

            Orchestrators = orchestrators;
        }

        /// <summary>
        /// Gets the list of <see cref="IAutomationOrchestrator"/> implementations
        /// available to this <see cref="AutomationOrchestratorFactory"/>.
        /// </summary>
        public IEnumerable<IAutomationOrchestrator> Orchestrators { get; private set; }

        /// <summary>
        /// Gets an <see cref="IAutomationOrchestrator"/> to use for automating a given device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> to automate.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> that has detected the device.
        /// </param>
        /// <returns>
        /// The <see cref="IAutomationOrchestrator"/> implementation to use for automating the device.
        /// </returns>
        public Tuple<IAutomationOrchestrator, IOrchestrationSettings> GetOrchestrator(IDevice device, IDeviceProvider deviceProvider)
        {
            return this.GetOrchestrator(device, deviceProvider, null);
        }

        /// <summary>
        /// Gets an <see cref="IAutomationOrchestrator"/> to use for automating a given device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> to automate.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> that has detected the device.
        /// </param>
        /// <param name="settings">
        /// A <see cref="MobileTestSettings"/> object that contains the settings to use while
        /// initializing the <see cref="IAutomationOrchestrator"/>.
        /// </param>
        /// <returns>
        /// The <see cref="IAutomationOrchestrator"/> implementation to use for automating the device.
        /// </returns>
        public Tuple<IAutomationOrchestrator, IOrchestrationSettings> GetOrchestrator(IDevice device, IDeviceProvider deviceProvider, MobileTestSettings settings)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // If an orchestrator has been specified, return it directly
            IAutomationOrchestrator orchestrator = null;
            // An explicit ID that is set but not found throws an error instead of falling back to
            // attribute or OS matching.
            if (settings != null && settings.Orchestrator != null && settings.Orchestrator != Guid.Empty)
            {
                // If more than one orchestrator has the same ID, the first one in injection order
                // wins.
                orchestrator = this.Orchestrators.Where(o => o.Id == settings.Orchestrator).FirstOrDefault();
                if (orchestrator == null)
                {
                    throw new AutomationOrchestratorNotFoundException($"An orchestrator with id {settings.Orchestrator} could not be found");
                }
            }

            if (orchestrator == null && deviceProvider != null)
            {
                // The attribute lookup includes inherited attributes. AllowMultiple = false keeps
                // SingleOrDefault from throwing.
                AutomationOrchestratorAttribute attribute = (AutomationOrchestratorAttribute)deviceProvider.GetType().GetTypeInfo().GetCustomAttributes(typeof(AutomationOrchestratorAttribute), true).SingleOrDefault();

                // If the device provider has a custom attribute, use this it.
                if (attribute != null)
                {
                    // This creates a new instance each time through its parameterless constructor.
                    // It is not taken from the injected list, so that type needs a public
                    // parameterless constructor.
                    orchestrator = (IAutomationOrchestrator)Activator.CreateInstance(attribute.OrchestratorType);
                }
            }

            if (orchestrator == null)
            {
                // SingleOrDefault throws if two injected orchestrators target the same operating
                // system, so there can be at most one per OS.
                orchestrator = this.Orchestrators.Where(automationOrchestrator => automationOrchestrator.TargetOperatingSystem == device.Configuration.OperatingSystem).SingleOrDefault();
            }

            if (orchestrator == null)
            {
                throw new AutomationOrchestratorNotFoundException();
            }

            IOrchestrationSettings orchestrationSettings = null;

            if (settings != null)
            {
                // Without settings, the orchestration settings returned are null.
                orchestrationSettings = settings.GetOrchestrationSettings(device.Configuration.OperatingSystem);
            }

            return new Tuple<IAutomationOrchestrator, IOrchestrationSettings>(orchestrator, orchestrationSettings);
        }
    }
}
