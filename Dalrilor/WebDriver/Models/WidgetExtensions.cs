using System.Collections.Generic;
using System.Linq;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Spy;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Provides extension methods for objects that implement the <see cref="IWidget"/>
    /// interface.
    /// </summary>
    public static class WidgetExtensions
    {
        /// <summary>
        /// Converts a widget information object to a source element object.
        /// </summary>
        /// <param name="widget">The <see cref="IWidget"/> to convert.</param>
        /// <param name="widgetsByClass">All widgets, grouped by class.</param>
        /// <param name="widgetsById">All widgets, grouped by widget ID.</param>
        /// <param name="widgetClassFactory">The class factory that creates widget instances.</param>
        /// <returns>The converted widget.</returns>
        public static SourceElement ToSourceElement(this IWidget widget, Dictionary<string, List<IWidget>> widgetsByClass, Dictionary<string, List<IWidget>> widgetsById, WidgetClassFactory widgetClassFactory)
        {
            // A null widget gives null, so a null child appears as a null entry in Children.
            if (widget == null)
            {
                return null;
            }

            // Children are converted recursively with the same lookups, so a deep tree means deep
            // recursion.
            var element = new SourceElement
            {
                ClassName = widget.ClassName,
                ClassNames = widget.ClassNames,
                Children = widget.Children?.Select(d => d.ToSourceElement(widgetsByClass, widgetsById, widgetClassFactory))?.ToArray(),
                Id = widget.Id,
                Text = widget.Text,
                Properties = widget.Properties,
                Rectangle = widget.Rectangle,
                Visible = widget.Visible,
                ElementId = widget.HashCodeString,
                SuggestedXPath = widget.SuggestedXPath(widgetsByClass, widgetsById, widgetClassFactory)
            };

            return element;
        }
    }
}
