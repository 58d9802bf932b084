using CodePlex.XPathParser;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Creates <see cref="WidgetDefinition"/> chains from other forms of locators.
    /// </summary>
    public static class WidgetDefinitionExtensions
    {
        /// <summary>
        /// Parses an XPath such as <c>//LinearLayout/Button[@text='OK'][2]</c> into a chain of
        /// definitions, one per step, the last step returned. Only element steps, "//",
        /// attribute and text() comparisons joined with "and", and positions are understood;
        /// anything else throws.
        /// </summary>
        /// <param name="xpath">The XPath.</param>
        /// <returns>The definition of the last step.</returns>
        public static WidgetDefinition FromXPath(string xpath)
        {
            return new XPathParser<WidgetDefinition>().Parse(xpath, new XPathWidgetDefinitionBuilder());
        }
    }
}
