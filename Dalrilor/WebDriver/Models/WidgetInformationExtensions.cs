using Dalrilor.Runtime;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Provides extension methods for objects that represent <see cref="IWidgetInformation"/>.
    /// </summary>
    public static class WidgetInformationExtensions
    {
        /// <summary>
        /// Converts from a <see cref="IWidgetInformation"/> object to a <see cref="WebElement"/> object.
        /// </summary>
        /// <param name="widgetInformation">The widget information to convert.</param>
        /// <returns>The converted widget.</returns>
        public static WebElement ToWebElement(this IWidgetInformation widgetInformation)
        {
            // A missing widget turns into a null element, not an empty one.
            if (widgetInformation == null)
            {
                return null;
            }

            // The hash code text is the element id, and GetWidgetDefinition matches widgets by
            // that same text later.
            return new WebElement
            {
                Element = widgetInformation.HashCode.ToString()
            };
        }
    }
}
