/*
 * Drives an iOS app under test by turning each UI action or query into a Frank-style request and
 * sending it through an IFranklyDriver. Most widget actions go through PerformOperation, which
 * checks the argument count against the selector, converts a WidgetDefinition into a UI query, and
 * posts a "map" request. Queries post "qmmap" requests, and their WidgetInformation results are
 * turned into CalabashWidget objects. Spy pages through every view in batches and then builds a
 * parent/child tree from the flat list. The widget class factory given at construction is shared
 * by every query conversion and every widget it builds.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.Automation.Calabash.Extensions;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Performance;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// iOS automation driver built on the Frank protocol; Android-style map, zoom and web-view
    /// calls are not supported here and throw.
    /// </summary>
    internal class FrankAutomationDriver : AutomationDriverBase, IiOSAutomationDriver
    {
        /// <summary>
        /// Sent as selector_engine on every query and operation request, so the server resolves UI
        /// queries with the same engine each time.
        /// </summary>
        private const string SelectorEngine = "calabash_uispec";

        private EndPoint seleniumEndPoint;
        /// <summary>
        /// Can be null when built through the endpoint constructor; it is passed as is to every
        /// ToUIQuery call and to every CalabashWidget.
        /// </summary>
        private WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Wraps the endpoint in a FranklyHttpDriver and chains to the main constructor with no
        /// Selenium endpoint and no widget class factory.
        /// </summary>
        public FrankAutomationDriver(EndPoint endpoint)
            : this(new FranklyHttpDriver(endpoint), null)
        {
            AutomationEventSource.Instance.Initialize(nameof(FrankAutomationDriver), $"endpoint: {endpoint}");
            this.MobilePlaybackSettings = new MobilePlaybackSettings();
        }

        internal FrankAutomationDriver(IFranklyDriver driver, WidgetClassFactory widgetClassFactory)
            : this(driver, null, widgetClassFactory)
        {
        }

        internal FrankAutomationDriver(IFranklyDriver driver, EndPoint seleniumEndPoint, WidgetClassFactory widgetClassFactory)
        {
            AutomationEventSource.Instance.Initialize(nameof(FrankAutomationDriver), $"driver type: {driver?.GetType()}");

            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            this.MobilePlaybackSettings = new MobilePlaybackSettings();
            this.Driver = driver;
            // Overrides the Calabash dialect that FranklyHttpDriver starts with, so requests are
            // posted as a raw JSON body instead of a form field named "json".
            this.Driver.Dialect = Dialect.Frank;

            this.seleniumEndPoint = seleniumEndPoint;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// ClearText adds this key to a widget definition so the focused text field is targeted by
        /// its hash code.
        /// </summary>
        public override string HashCodePropertyName => "hash";

        public override IEnumerable<string> WebViewWidgetClassNames => new string[] { "UIWebView", "WKWebView" };

        internal IFranklyDriver Driver { get; private set; }

        /// <summary>
        /// The driver returns the base FranklyResponse type, so the cast relies on VersionRequest
        /// naming VersionResponse as its response type.
        /// </summary>
        public async Task<Version> GetVersion(CancellationToken cancellationToken)
        {
            VersionRequest request = new VersionRequest();
            VersionResponse response = (VersionResponse) await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            return response.Version;
        }

        /// <summary>
        /// SpyFlat gathers every view as a flat list, and BuildHierarchy then links children to
        /// parents so that only the top-level widgets are returned.
        /// </summary>
        public override async Task<IEnumerable<IWidget>> Spy(bool includeHybrid, CancellationToken cancellationToken)
        {
            CalabashWidgetList widgets = await this.SpyFlat(cancellationToken).ConfigureAwait(false);
            widgets.BuildHierarchy(this.widgetClassFactory);
            return widgets.RootElements;
        }

        public override Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("You must use the Orchestrator to get the WebAutomationDriver");
        }

        public override async Task Tap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            AutomationEventSource.Instance.BeginAction(widget.ToString(), nameof(this.Tap));
            // "tap" has no colon, so PerformOperation expects no extra arguments.
            await this.PerformOperation(widget, "tap", cancellationToken).ConfigureAwait(false);
            AutomationEventSource.Instance.EndAction(widget.ToString(), nameof(this.Tap));
        }

        public override async Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            AutomationEventSource.Instance.BeginAction(widget.ToString(), "swipeByCoordinates");
            // The selector has five colons, so exactly five arguments must follow: speed, start x,
            // start y and the two offsets, in that order. Being ints, they are sent as numbers.
            await this.PerformOperation(widget, "swipeByCoordinates:x1:y1:xOffset:yOffset:", cancellationToken, speed, xCoordinate, yCoordinate, xOffset, yOffset).ConfigureAwait(false);
            AutomationEventSource.Instance.EndAction(widget.ToString(), "swipeByCoordinates");
        }

        public override async Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            AutomationEventSource.Instance.BeginAction(widget.ToString(), nameof(this.DoubleTap));
            await this.PerformOperation(widget, "doubleTap", cancellationToken).ConfigureAwait(false);
            AutomationEventSource.Instance.EndAction(widget.ToString(), nameof(this.DoubleTap));
        }

        public override async Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            AutomationEventSource.Instance.BeginAction(widget.ToString(), "LongPress");
            // "touchAndHold:" has one colon, so one argument is needed; the int 1 is sent as a
            // number, not as text.
            await this.PerformOperation(widget, "touchAndHold:", cancellationToken, 1).ConfigureAwait(false);
            AutomationEventSource.Instance.EndAction(widget.ToString(), nameof(this.LongClick));
        }

        /// <summary>
        /// Taps screen coordinates directly instead of resolving a widget through a query.
        /// </summary>
        public async Task Tap(int x, int y, CancellationToken cancellationToken)
        {
            TapRequest request = new TapRequest { X = x, Y = y };
            FranklyResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
        }

        public override async Task Type(string text, CancellationToken cancellationToken)
        {
            KeyboardRequest request = new KeyboardRequest
            {
                TextToType = text,
            };

            FranklyResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
        }

        /// <summary>
        /// Only Return and Backspace are mapped, to the characters "\n" and "\b" typed through the
        /// keyboard request; any other key throws NotSupportedException.
        /// </summary>
        public override Task SendKey(SpecialKey key, CancellationToken cancellationToken)
        {
            if (key == SpecialKey.Return)
            {
                return this.Type("\n", cancellationToken);
            }
            else if (key == SpecialKey.Backspace)
            {
                return this.Type("\b", cancellationToken);
            }

            throw new NotSupportedException();
        }

        public override async Task Back(CancellationToken cancellationToken)
        {
            // Taps the first match of the navigation bar's back button class through the ordinary
            // widget Tap, so it fails like any tap when no such button is on screen.
            WidgetDefinition backButton = new WidgetDefinition("UINavigationItemButtonView");
            await this.Tap(backButton, cancellationToken).ConfigureAwait(false);
        }

        public override async Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken)
        {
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

            // Only the text property can be set; the name is compared ignoring case, so "Text" and
            // "TEXT" also pass.
            if (!string.Equals(propertyName, "text", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            // Checked first so that a missing widget raises WidgetNotFoundException rather than an
            // error from the server.
            if (!await this.Exists(widgetDefinition, cancellationToken).ConfigureAwait(false))
            {
                throw new WidgetNotFoundException(widgetDefinition);
            }

            // Some Views, when set through setText, don't properly become available in UITextField isFirstResponder:1
            // To work around this, we first touch the text field. That ensures that it's the first responder.
            await this.PerformOperation(widgetDefinition, "touch", cancellationToken).ConfigureAwait(false);
            // The value is stringified by PerformOperation, so a non-string value such as 42 is
            // sent as "42".
            await this.PerformOperation(widgetDefinition, "setText:", cancellationToken, value).ConfigureAwait(false);
            // The bool true is not int or long, so PerformOperation sends it as the string "True".
            await this.PerformOperation(widgetDefinition, "endEditing:", cancellationToken, true).ConfigureAwait(false);
        }

        public override async Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            if (property == null || string.IsNullOrEmpty(property.Getter))
            {
                throw new ArgumentNullException(nameof(property));
            }

            SpyRequest request = new SpyRequest()
            {
                SelectorEngine = SelectorEngine,
                View = widgetDefinition.ToUIQuery(Dialect.Frank, this.widgetClassFactory),
            };

            // Every getter takes the default branch: the getter name itself becomes the method the
            // server calls on the matched view.
            switch (property.Getter)
            {
                default:
                    request.Operations.Add(new FranklyOperation() { MethodName = property.Getter });
                    break;
            }

            SpyResponse response = (SpyResponse)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            // Results are keyed by getter name; when the query matches nothing the method returns
            // null rather than throwing.
            var firstResult = response.Results.FirstOrDefault();

            if (firstResult == null)
            {
                return null;
            }

            return firstResult[property.Getter];
        }

        public override async Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            SpyRequest request = new SpyRequest()
            {
                SelectorEngine = SelectorEngine,
                View = widget.GetSpyDefinition().ToUIQuery(Dialect.Frank, this.widgetClassFactory)
            };

            // Properties whose getter is blank are dropped, both from the request and from the
            // copy-back loop below.
            WidgetProperty[] actualProperties = properties.Where(p => !string.IsNullOrWhiteSpace(p.Getter)).ToArray();

            // All getters go into one request, so a widget needs one round trip however many
            // properties are asked for.
            foreach (var property in actualProperties)
            {
                switch (property.Name)
                {
                    default:
                        request.Operations.Add(new FranklyOperation() { MethodName = property.Getter });
                        break;
                }
            }

            SpyResponse response = (SpyResponse)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            Dictionary<string, object> firstResult = response.Results.FirstOrDefault();

            if (firstResult == null)
            {
                return;
            }

            // Values are read by getter but stored under the property's Name; getters missing from
            // the result leave the widget's existing entry as it was.
            foreach (WidgetProperty property in actualProperties)
            {
                if (firstResult.ContainsKey(property.Getter))
                {
                    widget.Properties[property.Name] = firstResult[property.Getter];
                }
            }
        }

        public override async Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            if (widgets == null)
            {
                throw new ArgumentNullException(nameof(widgets));
            }

            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Widgets are read one after another, so n widgets cost n requests and the first
            // failure stops the rest.
            foreach (IWidget widget in widgets)
            {
                await this.GetProperties(widget, properties, cancellationToken).ConfigureAwait(false);
            }
        }

        public override async Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            IWidget widget = await this.GetWidget(widgetDefinition, cancellationToken).ConfigureAwait(false);
            // Null when GetWidget finds no match.
            return widget?.Rectangle;
        }

        public override async Task<IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            // Returns every match without building widgets; unlike GetWidget, several matches are
            // allowed.
            QueryOperationRequest<WidgetInformation> request = new QueryOperationRequest<WidgetInformation>
            {
                UrlPrefix = "qmmap",
                SelectorEngine = SelectorEngine,
                View = widgetDefinition.ToUIQuery(Dialect.Frank, this.widgetClassFactory)
            };

            QueryOperationResponse<WidgetInformation> response = (QueryOperationResponse<WidgetInformation>)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            return response.Results;
        }

        public override async Task<Rectangle> GetViewPort(CancellationToken cancellationToken)
        {
            ApplicationInfoRequest request = new ApplicationInfoRequest();
            ApplicationInfoResponse response = (ApplicationInfoResponse)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);

            // The viewport always starts at 0,0 and takes its size from the application info
            // response, cast to int.
            return new Rectangle(0,0, (int)response.Width, (int)response.Height);
        }

        public override async Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken)
        {
            GetOrientationRequest request = new GetOrientationRequest();
            GetOrientationResponse response = (GetOrientationResponse)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);

            // Any orientation other than plain landscape or portrait, including one the enum does
            // not name, is reported as Unspecified.
            switch (response.Orientation)
            {
                case FranklyOrientation.Landscape:
                    return ScreenOrientation.Landscape;
                case FranklyOrientation.Portrait:
                    return ScreenOrientation.Portrait;
                default:
                    return ScreenOrientation.Unspecified;
            }
        }

        public override async Task SetOrientation(ScreenOrientation orientation, CancellationToken cancellationToken)
        {
            SetOrientationRequest request = new SetOrientationRequest();

            // Unspecified falls back to Portrait, and Landscape always picks LandscapeLeft; any
            // other value throws.
            switch (orientation)
            {
                case ScreenOrientation.Unspecified:
                case ScreenOrientation.Portrait:
                    request.Orientation = FranklyDetailedOrientation.Portrait;
                    break;
                case ScreenOrientation.Landscape:
                    request.Orientation = FranklyDetailedOrientation.LandscapeLeft;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(orientation));
            }

            FranklyResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
        }

        public override async Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            QueryOperationRequest<WidgetInformation> request = new QueryOperationRequest<WidgetInformation>
            {
                UrlPrefix = "qmmap",
                SelectorEngine = SelectorEngine,
                Query = widgetDefinition.ToUIQuery(Dialect.Frank, this.widgetClassFactory),
                View = widgetDefinition.ToUIQuery(Dialect.Frank, this.widgetClassFactory)
            };

            QueryOperationResponse<WidgetInformation> response = (QueryOperationResponse<WidgetInformation>)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            // SingleOrDefault returns null when nothing matches and throws when the query matches
            // more than one view, so the definition must identify a single widget.
            WidgetInformation widgetInformation = response.Results.SingleOrDefault();

            if (widgetInformation == null)
            {
                return null;
            }

            return this.GetCalabashWidget(widgetInformation);
        }

        public override async Task DismissKeyboard(CancellationToken cancellationToken)
        {
            // Asks whichever text field currently holds focus to resign first responder, which
            // hides the keyboard without needing to know which field is focused.
            FranklyOperationRequest request = new FranklyOperationRequest
            {
                Query = "UITextField isFirstResponder:1",
                Operation = new FranklyOperation
                {
                    MethodName = "resignFirstResponder"
                },
                UrlPrefix = "map",
                SelectorEngine = SelectorEngine
            };

            FranklyResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
        }

        public override async Task ClearText(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            // With a widget given, tapping it first makes it the focused field; with null, the
            // field that already has focus is cleared.
            if (widgetDefinition != null)
            {
                await this.Tap(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }

            QueryOperationRequest<WidgetInformation> request = new QueryOperationRequest<WidgetInformation>
            {
                UrlPrefix = "qmmap",
                SelectorEngine = SelectorEngine,
                View = "UITextField isFirstResponder:1"
            };

            QueryOperationResponse<WidgetInformation> response = (QueryOperationResponse<WidgetInformation>)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            // Single throws unless exactly one text field is focused, so clearing fails when no
            // field or several fields report focus.
            WidgetInformation info = response.Results.Single();

            // The incoming definition is replaced by one that matches the focused field through
            // its hash code, so setText: reaches that exact field.
            widgetDefinition = new WidgetDefinition("UITextField");
            widgetDefinition.Properties.Add(this.HashCodePropertyName, info.HashCode.ToString());
            await this.PerformOperation(widgetDefinition, "setText:", cancellationToken, string.Empty).ConfigureAwait(false);
        }

        public override async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, CancellationToken cancellationToken)
        {
            // A target described only by its "marked" value can use the server's scrollToMark; any
            // other target uses the base class's scrolling.
            if (toWidgetDefinition.Properties.Count() == 1 && toWidgetDefinition.Properties.ContainsKey("marked"))
            {
                await this.ScrollTo(widgetDefinition, toWidgetDefinition.Properties["marked"], cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await base.ScrollTo(viewPort, widgetDefinition, toWidgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the request by hand instead of calling PerformOperation, so the false argument
        /// stays a JSON boolean rather than the string "False".
        /// </summary>
        public async Task ScrollTo(WidgetDefinition widgetDefinition, string marked, CancellationToken cancellationToken)
        {
            FranklyOperationRequest request = new FranklyOperationRequest();
            request.Operation.MethodName = "scrollToMark";
            request.Operation.Arguments.Add(marked);
            request.Operation.Arguments.Add(false);
            request.Query = widgetDefinition.ToUIQuery(Dialect.Frank, this.widgetClassFactory);
            // Uses the "cal_map" prefix, unlike PerformOperation, which posts to "map".
            request.UrlPrefix = "cal_map";
            request.SelectorEngine = SelectorEngine;
            FranklyResponse response = await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
        }

        /// <summary>
        /// The map calls from here to GetMapBounds all throw NotSupportedException.
        /// </summary>
        public override Task<double> GetMapZoom(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override async Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments)
        {
            // The expected count comes from the colons in the selector, for example
            // "swipeByCoordinates:x1:y1:xOffset:yOffset:" has five colons and needs five
            // arguments, while "tap" needs none.
            var expectedArgumentsCount = operationName.Count(c => c == ':');
            // A null array, which a caller can pass explicitly, counts as zero arguments.
            var actualArgumentsCount = arguments == null ? 0 : arguments.Length;

            // In case the number of arguments required by the operation does not match the number of arguments passed to the method,
            // throw an exception.
            if (expectedArgumentsCount != actualArgumentsCount)
            {
                throw new InvalidOperationException(string.Format("The {0} operation required {1} parameters, but only {2} parameters have been specified", operationName, expectedArgumentsCount, actualArgumentsCount));
            }

            // Uses widget.ToString(), so the widget must not be null.
            AutomationEventSource.Instance.BeginAction(widget.ToString(), operationName);

            FranklyOperationRequest request = new FranklyOperationRequest();
            request.Operation.MethodName = operationName;

            if (arguments != null)
            {
                foreach (var argument in arguments)
                {
                    // ints and longs stay numeric in the JSON.
                    if (argument is int || argument is long)
                    {
                        request.Operation.Arguments.Add(argument);
                    }
                    else
                    {
                        // Every other value is sent as text; interpolation turns null into an
                        // empty string and a bool into "True" or "False".
                        string argumentString = $"{argument}";
                        request.Operation.Arguments.Add(argumentString);
                    }
                }
            }

            request.Query = widget.ToUIQuery(Dialect.Frank, this.widgetClassFactory);
            request.UrlPrefix = "map";
            request.SelectorEngine = SelectorEngine;
            StandardResponse response = (StandardResponse)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();
            return response.Results;
        }

        /// <summary>
        /// Reads all views page by page so that a large view tree is not fetched in one response.
        /// </summary>
        internal async Task<CalabashWidgetList> SpyFlat(CancellationToken cancellationToken)
        {
            CalabashWidgetList widgets = new CalabashWidgetList();
            int from = 0;
            // Each request asks for the range from "from" to "from + 50000"; with 120000 views the
            // pages start at 0, 50000 and 100000, and the third returns fewer than 50000, which
            // ends the loop.
            int batchSize = 50000;

            while (true)
            {
                QueryOperationRequest<WidgetInformation> request = new QueryOperationRequest<WidgetInformation>
                {
                    UrlPrefix = "qmmap",
                    SelectorEngine = SelectorEngine,
                    Query = "all view",
                    View = "all view",
                    From = from,
                    To = from + batchSize
                };

                QueryOperationResponse<WidgetInformation> queryResponse = (QueryOperationResponse<WidgetInformation>)await this.Driver.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
                queryResponse.ThrowOnError();

                // Exclude all children of the status bar
                widgets.FilteredRootElements.Add("UIStatusBar");

                foreach (WidgetInformation widgetInformation in queryResponse.Results)
                {
                    CalabashWidget widget = this.GetCalabashWidget(widgetInformation);
                    widgets.Add(widget);
                }

                // A page shorter than the batch size is taken as the last one; a page of exactly
                // 50000 leads to one more request, which returns fewer and stops.
                if (queryResponse.Results.Length < batchSize)
                {
                    break;
                }

                from = from + batchSize;
            }

            return widgets;
        }

        private CalabashWidget GetCalabashWidget(WidgetInformation widgetInformation)
        {
            if (widgetInformation == null)
            {
                throw new ArgumentNullException(nameof(widgetInformation));
            }

            // The view's hash code and its parent's hash code are what BuildHierarchy later uses
            // to link each widget to its parent.
            CalabashWidget widget = new CalabashWidget(widgetInformation.HashCode, widgetInformation.ParentHashCode, MobileOperatingSystem.iOS, this.widgetClassFactory);
            widget.ClassName = widgetInformation.ClassName;
            
            // Class hierarchy can be absent from a result, and the widget then keeps only its own
            // ClassName.
            if (widgetInformation.ClassHierarchy != null)
            {
                foreach (var className in widgetInformation.ClassHierarchy)
                {
                    widget.ClassNames.Add(className);
                }
            }

            widget.Rectangle = widgetInformation.Rectangle.ToRectangle();
            widget.Id = widgetInformation.Id;
            widget.Visible = widgetInformation.Visible;
            widget.Text = widgetInformation.Text;

            return widget;
        }
    }
}
