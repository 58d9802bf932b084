using Dalrilor.Runtime;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// Allows widgets to be located using their link text.
    /// </summary>
    public class LinkTextStrategy : IStrategy
    {
        /// <summary>
        /// Gets the <see cref="LocatorStrategy"/>.
        /// </summary>
        public LocatorStrategy Strategy => LocatorStrategy.LinkText;

        /// <summary>
        /// Converts a value to a <see cref="WidgetDefinition"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The widget definition.</returns>
        public WidgetDefinition ConvertToWidgetDefinition(string value)
        {
            // Link text is matched through Marked rather than through a text property.
            return new WidgetDefinition().Marked(value);
        }

        /// <summary>
        /// Converts a value to an XPath selector.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The XPath selector.</returns>
        public string ToXPath(string value)
        {
            // Only anchor elements whose text is exactly the value match; "Home" gives
            // "//a[text()='Home']".
            return $"//a[text()={XPathLiteral(value ?? string.Empty)}]";
        }

        private static string XPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return $"'{value}'";
            }

            if (!value.Contains("\""))
            {
                return $"\"{value}\"";
            }

            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
