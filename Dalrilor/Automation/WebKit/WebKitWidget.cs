using Dalrilor.Primitives;
using Dalrilor.Runtime;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// An element of a web page as a widget.
    /// </summary>
    public class WebKitWidget : Widget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebKitWidget"/> class.
        /// </summary>
        /// <param name="id">
        /// The ID of the element.
        /// </param>
        /// <param name="className">
        /// The tag name of the element.
        /// </param>
        /// <param name="widgetClassFactory">
        /// The factory that gives the widget its class.
        /// </param>
        public WebKitWidget(string id, string className, WidgetClassFactory widgetClassFactory)
            : base(widgetClassFactory)
        {
            this.Id = id;
            this.ClassName = className;
            // Every element is an HTMLElement: the class of one whose tag has no class of its own.
            this.ClassNames.Add("HTMLElement");
            this.OperatingSystem = MobileOperatingSystem.Android;
            this.Visible = true;
        }
    }
}
