using Dalrilor.Runtime;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Contains information about the way a widget was resolved.
    /// </summary>
    public class ResolvedWidget
    {
        /// <summary>
        /// Gets or sets the <see cref="WidgetDefinition"/> used to find a widget.
        /// </summary>
        public WidgetDefinition WidgetDefinition { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IWidgetInformation"/> used to find a widget.
        /// </summary>
        public IWidgetInformation WidgetInformation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the widget was found.
        /// </summary>
        public bool Found => this.WidgetInformation != null;
    }
}
