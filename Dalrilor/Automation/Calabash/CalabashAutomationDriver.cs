/*
 * Drives an Android app through a Calabash server by turning each automation call into a Frankly
 * request (a named command, a UI query, a gesture or a method call on matched widgets) and sending
 * it with Driver.ExecuteAsync. Most calls then pass the response to ThrowOnError. Widget-targeted
 * calls convert a WidgetDefinition into a query string using the driver's dialect and the shared
 * widget class factory. Gestures and widget method calls first wait through base.Wait and raise
 * WidgetNotFoundException if the widget never appears. Method results come back as JSON, and
 * GetValueOrFault turns them into typed values, collections or MethodException objects. The public
 * constructor builds the HTTP driver and an optional Selenium driver from an endpoint map, while
 * the internal constructors take a ready driver; all of them end in the constructor that stores
 * the driver and sets its dialect to Calabash.
 */
namespace Dalrilor.Automation.Calabash
{
    using OpenQA.Selenium;
    using OpenQA.Selenium.Remote;
    using Dalrilor.Automation.Android;
    using Dalrilor.Automation.Frank;
    using Dalrilor.Common;
    using Dalrilor.Common.Android;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.Extensions;
    using Dalrilor.Runtime.Performance;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using ScreenOrientation = Dalrilor.Common.Android.ScreenOrientation;

    /// <summary>
    /// Starts, connects to, and provides actions on, a Calabash instance.
    /// </summary>
    public class CalabashAutomationDriver : AutomationDriverBase, IPerformanceDataSource
    {
        /// <summary>
        /// The Android class name of a WebView widget.
        /// </summary>
        public const string WebViewClassName = "android.webkit.WebView";

        /// <summary>
        /// The Android class name of a CrossWalk WebView widget.
        /// </summary>
        public const string CrossWalkClassName = "org.xwalk.core.XWalkView";

        /// <summary>
        /// Assigned only by the public constructor, so EndPoints is null for instances built
        /// through the internal constructors.
        /// </summary>
        private readonly IDictionary<EndPointType, EndPoint> endPoints;
        private readonly WidgetClassFactory widgetClassFactory;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CalabashAutomationDriver"/> class.
        /// </summary>
        /// <param name="endPoints">
        /// Describes the endpoints where the driver should connect.
        /// </param>
        /// <param name="widgetClassFactory">
        /// A factory that enumerates types that implement widgets.
        /// </param>
        public CalabashAutomationDriver(IDictionary<EndPointType, EndPoint> endPoints, WidgetClassFactory widgetClassFactory)
            : this(new FranklyHttpDriver(endPoints?[EndPointType.DeviceConnect]), endPoints != null && endPoints.ContainsKey(EndPointType.Selenium) ? endPoints[EndPointType.Selenium] : null, widgetClassFactory)
        {
            // Runs after the chained constructors have already stored the driver and set its
            // dialect, and logs a second initialization event that carries the device-connect
            // endpoint.
            AutomationEventSource.Instance.Initialize(nameof(CalabashAutomationDriver), $"endpoint: {endPoints[EndPointType.DeviceConnect]}");
            // Replaces the settings object that the chained constructor already created with a
            // fresh one.
            this.MobilePlaybackSettings = new MobilePlaybackSettings();

            this.endPoints = endPoints;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Turns the optional Selenium endpoint into a RemoteWebDriver through GetDriver; a null
        /// endpoint yields a null driver.
        /// </summary>
        internal CalabashAutomationDriver(IFranklyDriver driver, EndPoint seleniumEndPoint, WidgetClassFactory widgetClassFactory)
            : this(driver, GetDriver(seleniumEndPoint), widgetClassFactory)
        {
        }

        /// <summary>
        /// The cast picks the RemoteWebDriver overload rather than the EndPoint one, since a bare
        /// null would match both.
        /// </summary>
        internal CalabashAutomationDriver(IFranklyDriver driver, WidgetClassFactory widgetClassFactory)
            : this(driver, (RemoteWebDriver)null, widgetClassFactory)
        {
        }

        internal CalabashAutomationDriver(IFranklyDriver driver, RemoteWebDriver seleniumDriver, WidgetClassFactory widgetClassFactory)
        {
            AutomationEventSource.Instance.Initialize(nameof(CalabashAutomationDriver), $"driver type: {driver.GetType()}");
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            this.MobilePlaybackSettings = new MobilePlaybackSettings();

            this.Driver = driver;
            // Every ToUIQuery call in this class reads Driver.Dialect, so setting it here makes
            // all widget queries use Calabash syntax.
            this.Driver.Dialect = Dialect.Calabash;

            this.widgetClassFactory = widgetClassFactory;
        }
        #endregion

        #region properties

        /// <inheritdoc/>
        public override string HashCodePropertyName => "hashCode";

        /// <inheritdoc/>
        public override IEnumerable<string> WebViewWidgetClassNames => new string[] { WebViewClassName, CrossWalkClassName };

        /// <inheritdoc/>
        public IDictionary<EndPointType, EndPoint> EndPoints => this.endPoints;

        /// <summary>
        /// Set only in the core constructor; all requests in this class go through it.
        /// </summary>
        internal IFranklyDriver Driver { get; private set; }

        /// <summary>
        /// A new list is built on each access; GetChromiumWebViews matches widget class names
        /// against it with exact, case-sensitive comparison.
        /// </summary>
        private IList<string> ChromiumWebViewClasses => new List<string>() { "org.chromium.content.browser.JellyBeanContentView" };

        /// <summary>
        /// Class names that GetSelendroidWebViews treats as web views, matched exactly against each
        /// widget's ClassName.
        /// </summary>
        private IList<string> SelendroidWebViewClasses => new List<string>() { WebViewClassName, "org.apache.cordova.CordovaWebView" };
        #endregion

        #region IAutomationDriver implementation

        /// <inheritdoc/>
        public override async Task Tap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            // A tap is a single default touch sent against the widget's query.
            Gesture gesture = new Gesture()
            {
                Query = widget.ToUIQuery(this.Driver.Dialect, this.widgetClassFactory),
                Touches = new List<Touch>() { Touch.Default }
            };

            // PerformGesture waits for the widget, sends the gesture and logs under the given
            // name.
            await this.PerformGesture(widget, "Tap", gesture, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            Touch touchA = Touch.Default;
            Touch touchB = Touch.Default;
            // The second touch carries a Wait of 0.1, which travels with the gesture so the server
            // can separate the two touches.
            touchB.Wait = 0.1f;

            Gesture gesture = new Gesture()
            {
                Query = widget.ToUIQuery(this.Driver.Dialect, this.widgetClassFactory),
                Touches = new List<Touch>() { touchA, touchB }
            };

            await this.PerformGesture(widget, "DoubleTap", gesture, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            Touch touch = Touch.Default;
            // The longer Time on the single touch is what turns a plain tap into a long press.
            touch.Time = 1f;

            Gesture gesture = new Gesture()
            {
                Query = widget.ToUIQuery(this.Driver.Dialect, this.widgetClassFactory),
                Touches = new List<Touch>() { touch }
            };

            await this.PerformGesture(widget, "LongClick", gesture, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task Type(string text, CancellationToken cancellationToken)
        {
            // No query is attached, so this command is not tied to any widget definition.
            CommandRequest request = new CommandRequest()
            {
                Command = "keyboard_enter_text",
                Arguments = new string[] { text }
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
        }

        /// <inheritdoc/>
        public override async Task DismissKeyboard(CancellationToken cancellationToken)
        {   // "hide_soft_keyboard" returns "true" if the keyboard was visible and has been dismissed.
            // Return value can be ignored: we always want the keyboard hidden.
            CommandRequest request = new CommandRequest()
            {
                Command = "hide_soft_keyboard",
                Arguments = Array.Empty<string>()
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
        }

        /// <inheritdoc/>
        public override async Task ClearText(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            // A null definition means "whatever widget currently has focus", expressed as a query
            // on focused=true.
            if (widgetDefinition == null)
            {
                widgetDefinition = new WidgetDefinition();
                widgetDefinition.Properties.Add("focused", "true");
            }

            // Reads the widget's isFocused getter and converts the answer to bool.
            WidgetProperty focusedProperty = new WidgetProperty()
            {
                HasGetter = true,
                Getter = "isFocused",
                Type = typeof(bool)
            };

            // Goes through PerformFunction, so a widget that never appears raises
            // WidgetNotFoundException; a non-bool answer becomes null through the as-cast.
            bool? focused = await this.GetProperty(widgetDefinition, focusedProperty, cancellationToken).ConfigureAwait(false) as bool?;

            // Taps only on an explicit false: for example, false leads to a tap to give the widget
            // focus, while true or null skip the tap.
            if (focused == default(bool) && focused.HasValue)
            {
                await this.Tap(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }

            // Clears the text by calling setText with an empty string on the widget.
            await this.PerformAction(widgetDefinition, "setText", cancellationToken, new object[] { string.Empty }).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task SendKey(SpecialKey key, CancellationToken cancellationToken)
        {
            // Format "D" sends the key code's numeric value, not its enum name.
            KeyCode keyCode = KeyCodeMapper.GetKeyCode(key);
            CommandRequest request = new CommandRequest()
            {
                Command = "press_key",
                Arguments = new string[] { keyCode.ToString("D") }
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
        }

        /// <inheritdoc/>
        public override async Task<IEnumerable<IWidget>> Spy(bool includeHybrid, CancellationToken cancellationToken)
        {
            // Fetches every view as a flat list, then builds the tree locally.
            CalabashWidgetList widgetList = await this.SpyFlat(cancellationToken).ConfigureAwait(false);
            // The activity flag and name are set before BuildHierarchy so they are already in
            // place when the hierarchy is built.
            widgetList.InjectActivity = true;
            widgetList.ActivityName = await this.GetActivityName(cancellationToken).ConfigureAwait(false);
            widgetList.BuildHierarchy(this.widgetClassFactory);

            return widgetList.RootElements;
        }

        /// <inheritdoc/>
        /// <remarks>Web views inside the app are reached through the orchestrator's windows, not through this driver.</remarks>
        public override Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("You must use the Orchestrator to get the WebAutomationDriver");
        }

        /// <inheritdoc/>
        public override async Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments)
        {
            // The operation is a method call on the widget; its first result comes back as a plain value.
            return await this.PerformFunction(widget, typeof(object), cancellationToken, operationName, arguments ?? Array.Empty<object>()).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken)
        {
            // All three checks run before any request is sent; an empty property name is rejected
            // with the same exception type as a null one.
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The method name is "set" plus the property name as given, with no change of case:
            // "Text" becomes "setText", but "text" becomes "settext".
            await this.PerformAction(widgetDefinition, string.Format("set{0}", propertyName), cancellationToken, new object[] { value }).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // A null or empty property list returns without contacting the server, and the
            // widget's properties are left untouched.
            if (properties == null)
            {
                // Nothing to query
                return;
            }

            if (properties.Length == 0)
            {
                // Nothing to query
                return;
            }

            // Properties with no getter are skipped and keep their existing values.
            WidgetProperty[] workableProperties = properties.Where(p => p.Getter != null).ToArray();
            // Each getter becomes a zero-argument method, so all getters go to the server in one
            // request.
            Method[] methods = workableProperties.Select(p => new Method { Name = p.Getter, Arguments = Array.Empty<object>() }).ToArray();
            // Kept parallel to workableProperties by index, so the j-th result is converted to the
            // j-th property's type.
            Type[] types = workableProperties.Select(p => p.Type).ToArray();

            try
            {
                // The query comes from the widget's spy definition rather than from a
                // WidgetDefinition passed by the caller.
                var request = new WidgetMethodRequest(widget.GetSpyDefinition().ToUIQuery(this.Driver.Dialect, this.widgetClassFactory), string.Empty, methods, true, "qmspy");
                // Uses the overload that takes a request and does not call base.Wait; if the first
                // result token is an array, GetValueOrFault returns a Collection<object> with one
                // entry per type.
                var response = await this.PerformFunction(request, cancellationToken, types).ConfigureAwait(false) as Collection<object>;

                // Since the PerformFunction succeeded, the amount of returned types must
                // be the same as the amount of properties.
                for (int j = 0; j < workableProperties.Length; j++)
                {
                    // A getter that failed comes back as a MethodException entry; it is skipped so
                    // the other properties are still stored.
                    if (!(response[j] is MethodException))
                    {
                        widget.Properties[workableProperties[j].Name] = response[j];
                    }
                }
            }
            catch (MethodException)
            {
            }
        }

        /// <inheritdoc/>
        /// <returns>The value of the property.</returns>
        public override async Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken)
        {
            // Unlike the multi-property overload, this path waits for the widget and throws on any
            // method fault instead of swallowing it.
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // Calls the getter with no arguments and converts the single result token to
            // property.Type.
            return await this.PerformFunction(widgetDefinition, property.Type, cancellationToken, property.Getter, Array.Empty<object>()).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            if (widgets == null)
            {
                throw new ArgumentNullException(nameof(widgets));
            }

            // Queries the widgets one after another, with one server round trip per widget; each
            // call applies the same null or empty property rules.
            foreach (IWidget widget in widgets)
            {
                await this.GetProperties(widget, properties, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public override async Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            // Find does not wait for the widget; only the first match is used, and no match gives
            // a null result.
            WidgetInformation widget = (await this.Find(widgetDefinition, cancellationToken).ConfigureAwait(false)).FirstOrDefault() as WidgetInformation;
            Rectangle? result = null;

            if (widget != null)
            {
                WidgetRectangle rectangle = widget.Rectangle;
                result = rectangle.ToRectangle();
            }

            // Logs the outcome; a null rectangle shows as an empty string in the message.
            AutomationEventSource.Instance.EndActionMessage(widgetDefinition.ToString(), nameof(this.GetRectangle), $"GetRectangle: {result}");

            return result;
        }

        /// <inheritdoc/>
        public override async Task<IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            // EndAction below is reached only when the query succeeds, because ThrowOnError throws
            // before it.
            AutomationEventSource.Instance.BeginAction(widgetDefinition.ToString(), nameof(this.Find));

            // Sends a plain query, with no method call, that returns WidgetInformation for every
            // match.
            QueryRequest<WidgetInformation> request = new QueryRequest<WidgetInformation>(widgetDefinition.ToUIQuery(this.Driver.Dialect, this.widgetClassFactory));
            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as QueryResponse<WidgetInformation>;
            response.ThrowOnError();

            AutomationEventSource.Instance.EndAction(widgetDefinition.ToString(), nameof(this.Find));

            return response.Results;
        }

        /// <summary>
        /// Asks the server for the current activity name, which is returned as the response
        /// message; Spy uses it to label the hierarchy.
        /// </summary>
        public async Task<string> GetActivityName(CancellationToken cancellationToken)
        {
            CommandRequest request = new CommandRequest()
            {
                Command = "get_activity_name"
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();

            return response.Message;
        }

        /// <inheritdoc/>
        /// <returns>An empty rectangle.</returns>
        public override Task<Rectangle> GetViewPort(CancellationToken cancellationToken)
        {
            // Always returns an empty rectangle without contacting the server.
            return Task.FromResult(Rectangle.Empty);
        }

        /// <inheritdoc/>
        /// <returns>The current orientation of the device.</returns>
        public override async Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken)
        {
            AutomationEventSource.Instance.BeginAction(string.Empty, nameof(this.GetOrientation));
            CommandRequest request = new CommandRequest()
            {
                Command = "get_activity_orientation"
            };

            CommandResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();

            string orientation = response.Message;
            ScreenOrientation returnValue = ScreenOrientation.Undefined;

            // Matching ignores case, for example "LANDSCAPE" maps to Landscape; any other message
            // leaves the result as Undefined.
            if (string.Equals(orientation, "landscape", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = ScreenOrientation.Landscape;
            }
            else if (string.Equals(orientation, "portrait", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = ScreenOrientation.Portrait;
            }

            AutomationEventSource.Instance.EndAction(string.Empty, nameof(this.GetOrientation));
            return returnValue;
        }

        /// <inheritdoc/>
        public override async Task SetOrientation(ScreenOrientation orientation, CancellationToken cancellationToken)
        {
            AutomationEventSource.Instance.BeginAction(string.Empty, nameof(this.SetOrientation));
            string screenOrientation;
            // The strings sent are the same two words that GetOrientation recognizes; any value
            // outside the enum throws ArgumentOutOfRangeException.
            switch (orientation)
            {
                case ScreenOrientation.Landscape:
                    screenOrientation = "landscape";
                    break;
                case ScreenOrientation.Portrait:
                    screenOrientation = "portrait";
                    break;
                // Undefined has no server value, so they return without sending a
                // command.
                case ScreenOrientation.Undefined:
                    // This early return happens after BeginAction, so no EndAction is logged for
                    // Undefined.
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(orientation));
            }

            CommandRequest request = new CommandRequest()
            {
                Command = "set_activity_orientation",
                Arguments = new string[] { screenOrientation }
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
            AutomationEventSource.Instance.EndAction(string.Empty, nameof(this.SetOrientation));
        }

        /// <inheritdoc/>
        public override async Task Back(CancellationToken cancellationToken)
        {
            CommandRequest request = new CommandRequest()
            {
                Command = "go_back",
                Arguments = Array.Empty<string>()
            };

            // Unlike the other commands in this class, the response here is not passed to
            // ThrowOnError.
            await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override async Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            // The rectangle comes from Find, without waiting; if no widget matches, the swipe is
            // skipped silently.
            Rectangle? widgetRectangle = await this.GetRectangle(widget, cancellationToken).ConfigureAwait(false);

            if (widgetRectangle.HasValue)
            {
                // Coordinates are relative to the widget's top-left corner: a widget at (100,200)
                // with coordinates (10,20) and offsets (0,-150) drags from (110,220) to (110,70).
                int beginX = widgetRectangle.Value.X + xCoordinate;
                int beginY = widgetRectangle.Value.Y + yCoordinate;

                int endX = beginX + xOffset;
                int endY = beginY + yOffset;

                CommandRequest request = new CommandRequest()
                {
                    Command = "drag_coordinates",
                    Arguments = new string[] { beginX.ToString(), beginY.ToString(), endX.ToString(), endY.ToString() }
                };

                var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
                response.ThrowOnError();
            }
        }

        /// <inheritdoc/>
        public override async Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            // Get the new Rectangle object, which describes the new location of this object on the screen.
            // Unimportant values (text) are elminiated by the server before sending them back:
            // This reduces the amount of data sent over the wire.
            FranklyRequest request = new QueryRequest<WidgetInformation>(widgetDefinition.ToUIQuery(Dialect.Calabash, this.widgetClassFactory));
            // The query uses Dialect.Calabash directly instead of reading Driver.Dialect.
            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as QueryResponse<WidgetInformation>;
            response.ThrowOnError();

            CalabashWidgetList widgetInformationList = new CalabashWidgetList();
            widgetInformationList.AddRange(response.Results, MobileOperatingSystem.Android, this.widgetClassFactory);

            // Zero matches return null, and more than one match makes SingleOrDefault throw
            // InvalidOperationException.
            return widgetInformationList.SingleOrDefault();
        }

        /// <summary>
        /// Gets the zoom level of a map.
        /// </summary>
        /// <param name="cancellationToken">
        /// A token which can be used to cancel the task.
        /// </param>
        /// <returns>The current zoom level of the map.</returns>
        public override async Task<double> GetMapZoom(CancellationToken cancellationToken)
        {
            // The typed request makes the response expose the zoom as Value instead of a message
            // string.
            CommandRequest<double> request = new CommandRequest<double>()
            {
                Command = "get_map2_zoom",
                Arguments = Array.Empty<string>()
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse<double>;
            response.ThrowOnError();

            return response.Value;
        }

        /// <summary>
        /// Sets the zoom level of a map.
        /// </summary>
        /// <param name="zoomLevel">
        /// The new zoom level.
        /// </param>
        /// <param name="cancellationToken">
        /// A token which can be used to cancel the task.
        /// </param>
        public override async Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken)
        {
            // Invariant culture keeps '.' as the decimal separator, so 12.5 is sent as "12.5"
            // whatever the machine's culture is.
            CommandRequest request = new CommandRequest()
            {
                Command = "set_map2_zoom",
                Arguments = new string[] { zoomLevel.ToString(CultureInfo.InvariantCulture) }
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
        }


        /// <inheritdoc/>
        public override async Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken)
        {
            CommandRequest<GeoLocation> request = new CommandRequest<GeoLocation>()
            {
                Command = "get_map2_center",
                Arguments = Array.Empty<string>()
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse<GeoLocation>;
            response.ThrowOnError();

            return response.Value;
        }

        /// <inheritdoc/>
        public override async Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken)
        {
            if (center == null)
            {
                throw new ArgumentNullException(nameof(center));
            }

            CommandRequest request = new CommandRequest()
            {
                Command = "set_map2_center",
                Arguments = new string[] { center.Latitude.ToString(CultureInfo.InvariantCulture), center.Longitude.ToString(CultureInfo.InvariantCulture) }
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse;
            response.ThrowOnError();
        }

        /// <inheritdoc/>
        public override async Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken)
        {
            // The markers come back deserialized as an array in the response's Value.
            CommandRequest<GoogleMapMarker[]> request = new CommandRequest<GoogleMapMarker[]>()
            {
                Command = "get_map2_markers",
                Arguments = Array.Empty<string>()
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse<GoogleMapMarker[]>;
            response.ThrowOnError();

            return response.Value;
        }

        /// <inheritdoc/>
        public override async Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken)
        {
            CommandRequest<GeoMapBounds> request = new CommandRequest<GeoMapBounds>()
            {
                Command = "get_map2_bounds",
                Arguments = Array.Empty<string>()
            };

            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as CommandResponse<GeoMapBounds>;
            response.ThrowOnError();

            return response.Value;
        }
        #endregion

        #region Internal methods

        internal IList<CalabashWidget> GetSelendroidWebViews(CalabashWidgetList widgetList)
        {
            // Keeps only widgets whose class name exactly matches one of the Selendroid web view
            // class names.
            return widgetList.Where(cw => this.SelendroidWebViewClasses.Contains(cw.ClassName)).ToList();
        }

        internal IList<CalabashWidget> GetChromiumWebViews(CalabashWidgetList widgetList)
        {
            // Keeps only widgets whose class name exactly matches the Chromium content view class.
            return widgetList.Where(cw => this.ChromiumWebViewClasses.Contains(cw.ClassName)).ToList();
        }

        internal async Task<CalabashWidgetList> SpyFlat(CancellationToken cancellationToken)
        {
#pragma warning disable SA1009 // Closing parenthesis should be spaced correctly
            // The "all" prefix asks for every view, not only the visible ones, and "*" matches
            // every class.
            FranklyRequest request = new QueryRequest<WidgetInformation>("all *");
#pragma warning restore SA1009 // Closing parenthesis should be spaced correctly
            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as QueryResponse<WidgetInformation>;
            response.ThrowOnError();

            var widgetInformationList = new CalabashWidgetList();
            // Converts the raw results into widgets typed for Android through the widget class
            // factory, without building a hierarchy.
            widgetInformationList.AddRange(response.Results, MobileOperatingSystem.Android, this.widgetClassFactory);

            return widgetInformationList;
        }

        internal async Task<object> PerformFunction(WidgetMethodRequest request, CancellationToken cancellationToken, params Type[] types)
        {
            // Sends the request as is; callers that need the widget to exist must wait before
            // calling this.
            var response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false) as StandardResponse;
            response.ThrowOnError();

            // Success requires both a non-null result payload and a Success outcome.
            var success = response.Results != null && response.Outcome.Equals(FranklyOutcome.Success);
            AutomationEventSource.Instance.EndActionMessage(request.Query, nameof(this.PerformFunction), $"success: {success}");

            if (!success)
            {
                // Throws a bare Exception with no message.
                throw new Exception();
            }

            // The payload must be a JSON array with at least one element; anything else is
            // reported as a MethodException.
            if (!(response.Results is Newtonsoft.Json.Linq.JArray results) || results.Count < 1)
            {
                throw new MethodException();
            }

            // Only the first element is converted; if it is itself an array, each item is mapped
            // to the matching entry of types.
            object result = this.GetValueOrFault(results.First, types);

            // A fault at the top level is thrown, while faults inside a collection stay as entries
            // for the caller to check.
            if (result is MethodException)
            {
                throw (MethodException)result;
            }
            else
            {
                return result;
            }
        }

        #region Helper methods

        /// <summary>
        /// Sends a simple method to a widget.
        /// </summary>
        /// <param name="widgetDefinition">
        /// The widget on which to call a method.
        /// </param>
        /// <param name="method">
        /// The name of the method.
        /// </param>
        /// <param name="cancellationToken">
        /// A token which can be used to cancel the task.
        /// </param>
        /// <param name="arguments">
        /// Any optional arguments to supply to the method.
        /// </param>
        /// <returns>A <see cref="Task"/> that represents the method call.</returns>
        protected async Task PerformAction(WidgetDefinition widgetDefinition, string method, CancellationToken cancellationToken, params object[] arguments)
        {
            // Asks for an object result and discards it, so only failures matter to callers.
            await this.PerformFunction<object>(widgetDefinition, method, cancellationToken, arguments).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls a method named <paramref name="method"/> on a widget designated by <paramref name="widgetDefinition"/> that returns a <typeparamref name="T"/> value.
        /// </summary>
        /// <typeparam name="T">
        /// The type parameter to expect.
        /// </typeparam>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> describing which widget the method should be called on.
        /// </param>
        /// <param name="method">
        /// The method that should be called.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to interrupt the method call.
        /// </param>
        /// <param name="arguments">
        /// Any additional arguments needed to call the method.
        /// </param>
        /// <returns>
        /// A <see cref="Task{T}"/> that represents the method call, and that, upon completion,
        /// returns the value returned by the method call.
        /// </returns>
        protected async Task<T> PerformFunction<T>(WidgetDefinition widgetDefinition, string method, CancellationToken cancellationToken, params object[] arguments)
        {
            // T represents the type as the caller expects it.
            return (T)await this.PerformFunction(widgetDefinition, typeof(T), cancellationToken, method, arguments).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the method request first, then waits for the widget; the request is sent only
        /// when base.Wait reports it found.
        /// </summary>
        protected async Task<object> PerformFunction(WidgetDefinition widgetDefinition, Type type, CancellationToken cancellationToken, string method, params object[] arguments)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException("widget");
            }

            AutomationEventSource.Instance.BeginActionMessage(widgetDefinition.ToString(), nameof(this.PerformFunction), $"Performing method: {method} with {arguments}");

            WidgetMethodRequest request = new WidgetMethodRequest(widgetDefinition.ToUIQuery(this.Driver.Dialect, this.widgetClassFactory), method, arguments);
            // If the wait returns false, the code below logs the miss and throws
            // WidgetNotFoundException carrying the definition.
            if (await base.Wait(widgetDefinition, cancellationToken).ConfigureAwait(false))
            {
                AutomationEventSource.Instance.PerformingAction(widgetDefinition.ToString(), nameof(this.PerformFunction), "Widget found.");
                return await this.PerformFunction(request, cancellationToken, type).ConfigureAwait(false);
            }

            AutomationEventSource.Instance.EndActionMessage(widgetDefinition.ToString(), nameof(this.PerformFunction), "Widget definition not found.");
            throw new WidgetNotFoundException(widgetDefinition);
        }

        /// <summary>
        /// Extracts a value from a <see cref="Newtonsoft.Json.Linq.JToken"/> and returns it as the specified type.
        /// </summary>
        /// <param name="token">
        /// The token which to extract the value.
        /// </param>
        /// <param name="types">
        /// The c# type of the object that is expected to be returned.
        /// </param>
        /// <returns>The specified type, or the fault that happened instead.</returns>
        protected object GetValueOrFault(Newtonsoft.Json.Linq.JToken token, params Type[] types)
        {
            // Handles three token shapes: an array becomes a collection matched to types by
            // position, an object becomes a fault, and anything else is a single typed value.
            if (token is Newtonsoft.Json.Linq.JArray)
            {
                Newtonsoft.Json.Linq.JArray array = token as Newtonsoft.Json.Linq.JArray;
                var item = array.First;
                Collection<object> returnValue = new Collection<object>();

                // The array length must equal the number of types, so two getters need exactly two
                // results.
                if (array.Count != types.Length)
                {
                    throw new ArgumentException(nameof(types));
                }

                for (int i = 0; i < types.Length; i++)
                {
                    // Each item is converted with its own single type; a fault object in the array
                    // comes back as a MethodException entry instead of being thrown.
                    var value = this.GetValueOrFault(item, types[i]);
                    returnValue.Add(value);
                    // Moves to the next sibling token, keeping items aligned with types[i].
                    item = item.Next;
                }

                return returnValue;
            }

            if (token is Newtonsoft.Json.Linq.JObject)
            {
                // The fault's JSON is deserialized and its fields are copied into a
                // MethodException, which is returned rather than thrown.
                var faultObject = Newtonsoft.Json.JsonConvert.DeserializeObject<CalabashMethodFault>(token.ToString());
                return new MethodException(faultObject.Error, faultObject.MethodName, faultObject.ReceiverString, faultObject.ReceiverClass);
            }

            // A single scalar token needs exactly one expected type.
            if (types.Length != 1)
            {
                throw new ArgumentException(nameof(types));
            }

            // For example, with types { typeof(bool) } and the token true, the result is the
            // boolean true.
            return token.Value(types.First());
        }
        #endregion
        #endregion

        #region Private helper methods

        private static RemoteWebDriver GetDriver(EndPoint seleniumEndPoint)
        {
            if (seleniumEndPoint != null)
            {
                // Points at the endpoint's /wd/hub path with Android capabilities; the Selenium
                // RemoteWebDriver constructor starts a session when it is called.
                return new RemoteWebDriver(new Uri($"http://{seleniumEndPoint}/wd/hub"), DesiredCapabilities.Android());
            }

            return null;
        }

        private async Task PerformGesture(WidgetDefinition widget, string gestureName, Gesture gesture, CancellationToken cancellationToken)
        {
            // The gesture and name checks throw ArgumentException, not ArgumentNullException.
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (gesture == null)
            {
                throw new ArgumentException(nameof(gesture));
            }

            if (string.IsNullOrEmpty(gestureName))
            {
                throw new ArgumentException(nameof(gestureName));
            }

            AutomationEventSource.Instance.BeginAction(widget.ToString(), gestureName);

            // The gesture is sent only after base.Wait reports the widget present; otherwise
            // WidgetNotFoundException is thrown.
            if (await base.Wait(widget, cancellationToken).ConfigureAwait(false))
            {
                AutomationEventSource.Instance.PerformingAction(widget.ToString(), gestureName, "The widget is found.");
                // The server-side query timeout comes from the playback settings'
                // WaitForReadyTimeout.
                GestureRequest request = new GestureRequest()
                {
                    QueryTimeout = base.MobilePlaybackSettings.WaitForReadyTimeout
                };

                // Each request carries exactly one gesture.
                request.Gestures.Add(gesture);
                (await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false)).ThrowOnError();
            }
            else
            {
                throw new WidgetNotFoundException(widget);
            }

            // Reached only when the gesture succeeded, so failures leave the action without an end
            // event.
            AutomationEventSource.Instance.EndAction(widget.ToString(), gestureName);
        }

        private string GetWebViewName(object webViewIndex)
        {
            // Formats the index after a fixed prefix: index 0 gives "WEBVIEW_0".
            return string.Format("WEBVIEW_{0}", webViewIndex);
        }
        #endregion
    }
}
