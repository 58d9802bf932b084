using Dalrilor.Runtime;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// Implements the <see cref="LocatorStrategy.Id"/> strategy.
    /// </summary>
    public class IdStrategy : IStrategy
    {
        /// <summary>
        /// Gets the <see cref="LocatorStrategy"/>.
        /// </summary>
        public LocatorStrategy Strategy => LocatorStrategy.Id;

        /// <summary>
        /// Converts a value to a <see cref="WidgetDefinition"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The widget definition.</returns>
        public WidgetDefinition ConvertToWidgetDefinition(string value)
        {
            // The id is passed as given; empty or null handling is left to the Id extension.
            return new WidgetDefinition().Id(value);
        }

        /// <summary>
        /// Converts a value to an XPath selector.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The XPath selector.</returns>
        public string ToXPath(string value)
        {
            return $"//*[@id='{value}']";
        }
    }
}
