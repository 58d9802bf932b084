using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// The implementation of the ClassName strategy.
    /// </summary>
    public class ClassNameStrategy : IStrategy
    {
        /// <summary>
        /// Gets the <see cref="LocatorStrategy"/>.
        /// </summary>
        public LocatorStrategy Strategy => LocatorStrategy.ClassName;

        /// <summary>
        /// Converts a value to a <see cref="WidgetDefinition"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The widget definition.</returns>
        public WidgetDefinition ConvertToWidgetDefinition(string value)
        {
            // The value becomes the class name as given, with no parsing or checking.
            return new WidgetDefinition
            {
                ClassName = value
            };
        }

        /// <summary>
        /// Converts a value to an XPath selector.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The XPath selector.</returns>
        public string ToXPath(string value)
        {
            // The class name becomes the element name in the path, so "Button" gives "//Button".
            return "//" + value;
        }
    }
}
