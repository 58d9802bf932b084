using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// Implements the <see cref="LocatorStrategy.XPath"/> strategy.
    /// </summary>
    public class XPathStrategy : IStrategy
    {
        /// <summary>
        /// Gets the <see cref="LocatorStrategy"/>.
        /// </summary>
        public LocatorStrategy Strategy => LocatorStrategy.XPath;

        /// <summary>
        /// Converts a value to a <see cref="WidgetDefinition"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The widget definition.</returns>
        public WidgetDefinition ConvertToWidgetDefinition(string value)
        {
            // The XPath text is parsed into a definition by the extension; invalid paths fail
            // there.
            return WidgetDefinitionExtensions.FromXPath(value);
        }

        /// <summary>
        /// Converts a value to an XPath selector.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The XPath selector.</returns>
        public string ToXPath(string value)
        {
            // XPath needs no conversion, so the value is returned unchanged.
            return value;
        }
    }
}
