using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Thrown when no widget on the screen matches a <see cref="WidgetDefinition"/>.
    /// </summary>
    public class WidgetNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetNotFoundException"/> class.
        /// </summary>
        public WidgetNotFoundException()
            : base("The widget could not be found.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetNotFoundException"/> class for a
        /// definition.
        /// </summary>
        /// <param name="widgetDefinition">The definition no widget matched.</param>
        public WidgetNotFoundException(WidgetDefinition widgetDefinition)
            : base($"No widget matches {widgetDefinition}.")
        {
            this.WidgetDefinition = widgetDefinition;
        }

        /// <summary>
        /// Gets the definition no widget matched.
        /// </summary>
        public WidgetDefinition WidgetDefinition { get; }
    }
}
