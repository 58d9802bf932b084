using HtmlAgilityPack.CssSelectors.NetCore;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;
using System;
using System.Linq;
using System.Reflection;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// Provides support for CSS selectors.
    /// </summary>
    public class CssStrategy : IStrategy
    {
        /// <summary>
        /// Gets the <see cref="LocatorStrategy"/>.
        /// </summary>
        public LocatorStrategy Strategy => LocatorStrategy.CssSelector;

        /// <summary>
        /// Converts a value to a <see cref="WidgetDefinition"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The widget definition.</returns>
        public WidgetDefinition ConvertToWidgetDefinition(string value)
        {
            // Only the first selector of the parsed list is used; the rest of a compound selector
            // is dropped, and an empty list makes First throw.
            var selector = CssSelector.Parse(value).First();
            // The class-name selector type is looked up by name inside the library's assembly, so
            // a renamed type in the library would reject every selector.
            if (selector.GetType() != typeof(CssSelector).GetTypeInfo().Assembly.GetType("HtmlAgilityPack.CssSelectors.NetCore.Selectors.ClassNameSelector"))
            {
                throw new ArgumentException("Only classname is supported.", nameof(value));
            }

            // The selector text of a class-name selector becomes the widget class name.
            return new WidgetDefinition
            {
                ClassName = selector.Selector
            };
        }

        /// <summary>
        /// Converts a value to an XPath selector.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The XPath selector.</returns>
        public string ToXPath(string value)
        {
            // CSS selectors can become widget definitions but never XPath, so callers that need
            // XPath must not pick this strategy.
            throw new NotSupportedException("Converting CSS selectors to XPath is not supported.");
        }
    }
}
