using System;
using System.Reflection;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Specifies the type of <see cref="IAutomationOrchestrator"/> to create in
    /// order to automate the devices of a device provider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class AutomationOrchestratorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationOrchestratorAttribute"/> class.
        /// </summary>
        /// <param name="orchestratorType">
        /// The type of the <see cref="IAutomationOrchestrator"/> which will prepare, install and execute test applications.
        /// </param>
        public AutomationOrchestratorAttribute(Type orchestratorType)
        {
            if (orchestratorType == null)
            {
                throw new ArgumentNullException(nameof(orchestratorType));
            }

            // This is checked at attribute construction, so AutomationOrchestratorFactory can cast
            // the Activator result without checking it again.
            if (!typeof(IAutomationOrchestrator).GetTypeInfo().IsAssignableFrom(orchestratorType))
            {
                throw new ArgumentOutOfRangeException(nameof(orchestratorType));
            }

            this.OrchestratorType = orchestratorType;
        }

        /// <summary>
        /// Gets the type of orchestrator to create.
        /// </summary>
        public Type OrchestratorType { get; private set; }
    }
}
