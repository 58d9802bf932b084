/*
 * Lists over HTTP GET the widget classes held by the injected factory.
 */
namespace Dalrilor.WebDriver.Controllers
{
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Mvc;
    using Dalrilor.Runtime;

    /// <summary>
    /// Gets a list of known widget classes (Select, Checkbox, RichTextBox, ...).
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    public class WidgetClassController : Controller
    {
        private readonly WidgetClassFactory widgetClassFactory;

        public WidgetClassController(WidgetClassFactory widgetClassFactory)
        {
            this.widgetClassFactory = widgetClassFactory;
        }

        [Route("wd/hub/dalrilor/widgetClass")]
        [HttpGet]
        public IEnumerable<WidgetClass> GetWidgetClasses()
        {
            // Only the values of the factory's dictionary are returned; the keys are not sent, and
            // the order is the dictionary's enumeration order.
            return this.widgetClassFactory.WidgetClasses.Values;
        }
    }
}
