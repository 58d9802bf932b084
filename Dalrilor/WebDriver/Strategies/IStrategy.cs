/*
 * Contract for a locator strategy: names its LocatorStrategy and turns a locator value into a
 * WidgetDefinition or an XPath string.
 */
using Dalrilor.WebDriver.Models;
using Dalrilor.Runtime;

namespace Dalrilor.WebDriver.Strategies
{
    public interface IStrategy
    {
        LocatorStrategy Strategy { get; }

        WidgetDefinition ConvertToWidgetDefinition(string value);

        string ToXPath(string value);
    }
}
