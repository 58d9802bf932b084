using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Performance;
using Dalrilor.Runtime.WebKit;
using Selenium.Atoms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Provides functions to control a web browser through the webkit remote debug
    /// protocol.
    /// </summary>
    public class WebKitAutomationDriver : AutomationDriverBase, IBrowserAutomationDriver
    {
        private bool disposed;
        private WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebKitAutomationDriver"/> class, which provides automation access to
        /// a web browser.
        /// </summary>
        /// <param name="client">
        /// The <see cref="IDebuggerClient"/> object that represents the browser to control.
        /// </param>
        /// <param name="widgetClassFactory">
        /// A class factory that creates instances of <see cref="IWidget"/> objects based on their widget classes.
        /// </param>
        public WebKitAutomationDriver(IDebuggerClient client, WidgetClassFactory widgetClassFactory)
        {
            // Only the client is required. widgetClassFactory may be null and is passed on only by
            // GetWidget.
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            this.Client = client;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Gets the <see cref="IDebuggerClient"/> object that represents the browser to control.
        /// </summary>
        public IDebuggerClient Client { get; private set; }

        /// <summary>
        /// Gets the name of the property that holds the node ID of an element.
        /// </summary>
        public override string HashCodePropertyName => "QM_HashCode";

        /// <summary>
        /// Gets the URL of the current webpage.
        /// </summary>
        public Uri Url
        {
            get
            {
                // When the script result is not a string, or not an absolute URI, TryCreate leaves
                // url null and the property returns null.
                Uri.TryCreate(this.Execute("return document.URL;", null, CancellationToken.None).Result as string, UriKind.Absolute, out Uri url);
                return url;
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<string> WebViewWidgetClassNames => throw new NotImplementedException();

        /// <summary>
        /// Retrieves a description of the current screen.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task<string> GetSource(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            // The document node id is fetched fresh, so the markup reflects the page at the time
            // of the call.
            long node = await this.Client.GetDocumentNodeId(cancellationToken).ConfigureAwait(false);
            return await this.Client.GetOuterHtml(node, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public Task<IWidget> GetRootWidget()
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <summary>
        /// Retrieves the source code of an HTML element.
        /// </summary>
        /// <param name="widget">
        /// The element for which to retrieve the source code.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. If the operation
        /// is successful, the  <see cref="Task.Result"/> contains the HTML source code of <paramref name="widget"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="widget"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public Task<string> GetOuterHtml(IWidgetInformation widget, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // HashCode holds the node id, and the cast requires it to be a long.
            return this.Client.GetOuterHtml((long)widget.HashCode, cancellationToken);
        }

        /// <summary>
        /// Gets a value indicating whether an HTML element is currently displayed.
        /// </summary>
        /// <param name="elementId">
        /// The element for which to check whether it is displayed.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. If the operation
        /// is successful, the  <see cref="Task.Result"/> returns <see langword="true"/> if <paramref name="elementId"/>
        /// is displayed, <see langword="false" /> otherwise.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken)
        {
            return this.ExecuteAtom<bool>(Atoms.IsDisplayed, new object[] { new SeleniumElement() { Element = ":wdc:" + elementId }, false }, cancellationToken);
        }

        /// <summary>
        /// Gets a value indicating whether an HTML element is currently enabled.
        /// </summary>
        /// <param name="elementId">
        /// The element for which to check whether it is enabled.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. If the operation
        /// is successful, the  <see cref="Task.Result"/> returns <see langword="true"/> if <paramref name="elementId"/>
        /// is enabled, <see langword="false" /> otherwise.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public Task<bool> GetEnabled(string elementId, CancellationToken cancellationToken)
        {
            // IsEnabled takes only the element, while IsDisplayed above also takes a second
            // argument of false.
            return this.ExecuteAtom<bool>(Atoms.IsEnabled, new object[] { new SeleniumElement() { Element = ":wdc:" + elementId } }, cancellationToken);
        }

        /// <inheritdoc/>
        public override async Task<IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            this.EnsureNotDisposed();

            // When the definition already carries a node id, no page lookup happens. The id is not
            // checked against the document, so a stale id only shows up when it is used. The value
            // must parse as a long.
            if (widgetDefinition.Properties.ContainsKey(this.HashCodePropertyName))
            {
                // long.Parse throws FormatException or OverflowException when the stored id is not
                // a valid long.
                var hashCode = long.Parse(widgetDefinition.Properties[this.HashCodePropertyName]);

                WebKitWidgetInformation result = new WebKitWidgetInformation()
                {
                    ClassName = null,
                    HashCode = hashCode,
                    Id = null,
                    Text = null
                };

                return new IWidgetInformation[] { result };
            }

            // The leading "//" makes the XPath match at any depth in the document.
            string xpath = "//" + widgetDefinition.ToXPath();

            return await this.Find(xpath, "xpath", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Finds one or more elements based on the property values of their HTML representation.
        /// </summary>
        /// <param name="value">
        /// An expression that identifies a widget. Only widgets that match this expression are
        /// returned.
        /// </param>
        /// <param name="using">
        /// A value which indicates the type of expression used to match widgets. In most circumstances,
        /// this is set to <c>xpath</c>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task<IEnumerable<IWidgetInformation>> Find(string value, string @using, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var elements = await this.ExecuteAtom<SeleniumElement[]>(Atoms.FindElements, new object[] { @using, value }, cancellationToken).ConfigureAwait(false);

            List<IWidgetInformation> widgets = new List<IWidgetInformation>();

            foreach (var element in elements)
            {
                // Element ids take the form ":wdc:" followed by a node id. RemoveEmptyEntries
                // drops the empty piece before the first colon, so ":wdc:42" splits into exactly
                // two parts and any other shape is rejected.
                var items = element.Element.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length != 2)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // A part that is not numeric throws FormatException, and one outside the long
                // range throws OverflowException.
                var hashCode = long.Parse(items[1]);

                WebKitWidgetInformation result = new WebKitWidgetInformation()
                {
                    ClassName = null,
                    HashCode = hashCode,
                    Id = null,
                    Text = null
                };

                widgets.Add(result);
            }

            return widgets;
        }

        /// <summary>
        /// Gets a <see cref="WebKitWidgetInformation"/> object which represents the widget that is currently in focus.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="WebKitWidgetInformation"/> object which represents the widget that is currently in focus.
        /// </returns>
        public async Task<IWidgetInformation> GetActiveElement(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            var result = await this.ExecuteAtom<SeleniumElement>(Atoms.ActiveElement, Array.Empty<object>(), cancellationToken).ConfigureAwait(false);
            // This relies on the same ":wdc:<id>" shape without checking the part count. Fewer
            // than two parts throw IndexOutOfRangeException, and a null atom result throws before
            // the split.
            var nodeId = long.Parse(result.Element.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1]);
            return new WebKitWidgetInformation()
            {
                HashCode = nodeId
            };
        }

        /// <inheritdoc/>
        public async override Task Tap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var node = await this.GetObjectId(widget, cancellationToken).ConfigureAwait(false);

            // The function runs with this bound to the resolved node, and focus is given before
            // the click.
            await this.Client.CallFunctionOn(node, "function() { this.focus(); this.click(); }", true, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the text represented by an HTML element.
        /// </summary>
        /// <param name="elementId">
        /// The element for which to retrieve the text.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation, and, if succesful,
        /// contains the text displayed in the element identfied by <paramref name="elementId"/>.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task<string> GetText(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var element = new SeleniumElement() { Element = ":wdc:" + elementId };
            // The element is rebuilt as a page-side object first and passed to the atom in that
            // form, not as the raw SeleniumElement.
            var remoteObject = await this.CreateRemoteObject(element, cancellationToken).ConfigureAwait(false);

            return await this.ExecuteAtom<string>(Atoms.GetText, new object[] { remoteObject }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Simulates a click on an element.
        /// </summary>
        /// <param name="elementId">
        /// The element on which to click.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task Click(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (!(this.Client is AndroidDebuggerClient))
            {
                // Click only seems halfway supported in Chrome, so use a fallback mechanism via the Execute script function
                await this.Execute("arguments[0].focus(); arguments[0].click();", new Collection<object>() { new SeleniumElement() { Element = ":wdc:" + elementId } }, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // On Chrome versions for Android, Click works, and using Execute doesn't
                await this.ExecuteElementAtom<object>(
                    Atom.GetInjectableAtom(AtomType.Click, AtomTarget.Android),
                    new SeleniumElement() { Element = ":wdc:" + elementId }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public async Task NavigateTo(Uri url, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            // The absolute string form of the URI is what goes to the client.
            await this.Client.Navigate(url.ToString(), cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override async Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // Single throws InvalidOperationException unless the definition matches exactly one
            // element.
            var widget = (await this.Find(widgetDefinition, cancellationToken).ConfigureAwait(false)).Single();
            var node = await this.Client.ResolveNode((long)widget.HashCode, cancellationToken).ConfigureAwait(false);
            var result = await this.Client.GetProperties(node.ObjectId, cancellationToken).ConfigureAwait(false);

            return result[property.Getter];
        }

        /// <inheritdoc/>
        public override Task Back(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void Forward()
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void ClearCookies()
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void PerformDialogAction(string text)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void PerformDialogAction(DialogResult action)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public async Task Close()
        {
            this.EnsureNotDisposed();

            await this.Client.CloseSession().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override async Task Type(string text, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // One key event is sent per UTF-16 char, so a surrogate pair goes out as two events.
            // An empty string sends nothing.
            foreach (var character in text)
            {
                await this.Client.DispatchKeyEvent(character, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public override Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override async Task<IList<PerformanceMetric>> GetPerformanceData(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            Dictionary<string, object> timingData = await this.ExecuteScript<Dictionary<string, object>>("return window.performance.timing", null, cancellationToken).ConfigureAwait(false);

            // A null dictionary, which also comes back when the atom result has an unexpected
            // shape, gives an empty list, not an error.
            if (timingData == null)
            {
                return new List<PerformanceMetric>();
            }

            // The derived values come from PerformanceTiming. Every metric is reported in
            // milliseconds under the key shown.
            var timing = new PerformanceTiming(timingData);

            // Calculate a bunch of performance metrics
            var performanceData = new Dictionary<string, long>
            {
                { "Redirect", timing.Redirect },
                { "TCP", timing.TCP },
                { "AppCache", timing.AppCache },
                { "DNS", timing.DNS },
                { "Request", timing.Request },
                { "Response", timing.Response },
                { "TTFB", timing.TTFB },
                { "DomProcessing", timing.DomProcessing },
                { "DomContentLoaded", timing.DomContentLoaded },
                { "Load", timing.Load },
                { "LoadingTime", timing.LoadingTime },
                { "UX", timing.UX }
            };

            // The list holds one metric per dictionary entry, all with the same unit text.
            return performanceData.Select(t => new PerformanceMetric
            {
                Name = t.Key,
                Units = "milliSeconds",
                Value = t.Value
            }).ToList();
        }

        /// <inheritdoc/>
        public override async Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (widgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(widgetDefinition));
            }

            // The definition must carry the node id property, otherwise the indexer throws
            // KeyNotFoundException. No XPath lookup is done here.
            string elementId = widgetDefinition.Properties[this.HashCodePropertyName].ToString();

            // Both atoms use the Android target whatever the client is. Position and size take two
            // separate page calls, so a layout change between them can mix values.
            var topLeft = await this.ExecuteElementAtom<Point>(Atom.GetInjectableAtom(AtomType.GetLocationInView, AtomTarget.Android), new SeleniumElement() { Element = ":wdc:" + elementId }, cancellationToken).ConfigureAwait(false);
            var size = await this.ExecuteElementAtom<Size>(Atom.GetInjectableAtom(AtomType.GetSize, AtomTarget.Android), new SeleniumElement() { Element = ":wdc:" + elementId }, cancellationToken).ConfigureAwait(false);

            return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)size.Width, (int)size.Height);
        }

        /// <inheritdoc/>
        public override async Task<Rectangle> GetViewPort(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            // The script returns height first and width second. Rectangle takes width then height,
            // so the indexes are swapped below: [800, 360] gives Rectangle(0, 0, 360, 800).
            var result = (JArray)await this.Execute("return [document.documentElement.clientHeight, document.documentElement.clientWidth];", null, cancellationToken).ConfigureAwait(false);
            
            var resultObjects = result.ToObject<object[]>();

            // Whole JSON numbers come back from ToObject as boxed long. They must be unboxed as
            // long before narrowing, because a direct (int) cast of a boxed long throws
            // InvalidCastException.
            return new Rectangle(0, 0, (int)(long)resultObjects[1], (int)(long)resultObjects[0]);
        }

        public override Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override async Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var widget = (await this.Find(widgetDefinition, cancellationToken).ConfigureAwait(false)).Single();

            return new WebKitWidget(widget.Id, widget.ClassName, this.widgetClassFactory);
        }

        /// <inheritdoc/>
        public Task Hover(WidgetDefinition widget, int offsetX, int offsetY, int millisecondsDuration, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        public override Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public Task MouseMove(WidgetDefinition widget, int offsetX, int offsetY, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void Pause(WidgetDefinition widget)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public void Play(WidgetDefinition widget)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task SendKey(SpecialKey key, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task SetOrientation(ScreenOrientation orientation, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task<IEnumerable<IWidget>> Spy(bool includeHybrid, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task<double> GetMapZoom(CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            throw new NotImplementedException();
        }

        #region IDisposable Support
        /// <summary>
        /// Releases all resources used by this <see cref="WebKitAutomationDriver" />.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call does nothing.
            if (disposed)
            {
                return;
            }

            this.Client.Dispose();

            // From here on, every method that calls EnsureNotDisposed throws
            // ObjectDisposedException. Methods that forward straight to Client do not check.
            disposed = true;
        }
        #endregion

        /// <inheritdoc/>
        public override async Task<IReadOnlyCollection<string>> GetWindowHandles(string widgetClass, CancellationToken cancellationToken)
        {
            return await this.Client.GetWindowHandles().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, Direction direction, int timeout, CancellationToken cancellationToken)
        {
            // Direction and timeout are dropped, and scrolling always brings the target into view
            // in one step.
            return this.ScrollTo(viewPort, widgetDefinition, toWidgetDefinition, cancellationToken);
        }

        /// <inheritdoc/>
        public override async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, CancellationToken cancellationToken)
        {
            // Only the target definition is used, and viewPort and widgetDefinition play no part.
            // First throws InvalidOperationException when nothing matches. The cast assumes Find
            // returns WebKitWidgetInformation, which both Find paths do.
            var toWidget = (await this.Find(toWidgetDefinition, cancellationToken).ConfigureAwait(false)).First();
            string elementId = ((WebKitWidgetInformation)toWidget).HashCode.ToString();
            
            // scrollIntoView(true) lines up the element's top edge with the top of the scrollable
            // area.
            await this.Execute("arguments[0].scrollIntoView(true);", new Collection<object> { new SeleniumElement() { Element = ":wdc:" + elementId } }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the value of an HTML element.
        /// </summary>
        /// <param name="elementId">
        /// The HTML element for which to set the value.
        /// </param>
        /// <param name="value">
        /// The new value of <paramref name="elementId"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The element is not displayed or not enabled.
        /// </exception>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task SetValue(string elementId, string[] value, CancellationToken cancellationToken)
        {
            // Disposal is checked inside GetDisplayed through ExecuteAtom, after the null check.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The element must be visible and enabled before any input is sent. Each failing check
            // throws InvalidOperationException with no message.
            if (!await this.GetDisplayed(elementId, cancellationToken).ConfigureAwait(false))
            {
                throw new InvalidOperationException();
            }

            if (!await this.GetEnabled(elementId, cancellationToken).ConfigureAwait(false))
            {
                throw new InvalidOperationException();
            }

            // Key events go to whatever element has focus, so focus has to move to the target
            // before typing. The click only happens when the element is not already focused.
            if (!await this.IsFocused(elementId, cancellationToken).ConfigureAwait(false))
            {
                await this.Click(elementId, cancellationToken).ConfigureAwait(false);
            }

            if (this.Client.CanDispatchKeyEvent)
            {
                // Characters are sent one by one, in order, across all blocks. An empty array or
                // empty blocks send nothing.
                foreach (var block in value)
                {
                    foreach (var character in block)
                    {
                        await this.Client.DispatchKeyEvent(character, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // Without key events the blocks are joined and assigned in one step, so {"ab",
                // "cd"} sets "abcd" and an empty array sets "". Only the value property is written
                // here.
                var text = string.Join(string.Empty, value);
                await this.Execute("arguments[0].value = arguments[1];", new Collection<object> { new SeleniumElement() { Element = ":wdc:" + elementId }, text }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reloads the current page.
        /// </summary>
        /// <param name="ignoreCache">
        /// A value indicating whether to reload the page from the server or 
        /// whether to use the page in the local web browser cache.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            await this.Client.Reload(ignoreCache, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes any arbitrary script inside the browser.
        /// </summary>
        /// <param name="script">
        /// The script to execute.
        /// </param>
        /// <param name="args">
        /// Input arguments to the script.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation if executing
        /// the script was successful, and contains the result of the script.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public override Task<object> Execute(string script, Collection<object> args, CancellationToken cancellationToken)
        {
            // A null collection stays null and is passed on as the arguments value.
            return this.ExecuteScript<object>(script, args?.ToArray(), cancellationToken);
        }

        /// <summary>
        /// Executes any arbitrary script inside the browser.
        /// </summary>
        /// <typeparam name="T">
        /// The result of the script.
        /// </typeparam>
        /// <param name="script">
        /// The script to execute.
        /// </param>
        /// <param name="arguments">
        /// Input arguments to the script.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation if executing
        /// the script was successful, and contains the result of the script.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task<T> ExecuteScript<T>(string script, object[] arguments, CancellationToken cancellationToken)
        {
            // Script and arguments go to the ExecuteScript atom as its two positional arguments,
            // and the result uses the same envelope handling as every other atom.
            return await this.ExecuteAtom<T>(Atoms.ExecuteScript, new object[] { script, arguments }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Submits a form.
        /// </summary>
        /// <param name="elementId">
        /// A element which identifies the form to submit.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="WebDriverException">
        /// An error occurred while communicating with the browser.
        /// </exception>
        public async Task Submit(string elementId, CancellationToken cancellationToken)
        {
            // https://developer.mozilla.org/en-US/docs/Web/API/HTMLFormElement/submit

            await this.ExecuteAtom<object>(Atoms.Submit, new object[] { new SeleniumElement() { Element = ":wdc:" + elementId } }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the autorotation capabilities of the device.
        /// </summary>
        /// <param name="alpha">
        /// A value indicating whether the device should rotate itself around its X axis.
        /// </param>
        /// <param name="beta">
        /// A value indicating whether the device should rotate itself around its Y axis.
        /// </param>
        /// <param name="gamma">
        /// A value indicating whether the device should rotate itself around its Z axis.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task SetDeviceOrientation(double alpha, double beta, double gamma, CancellationToken cancellationToken)
        {
            return this.Client.SetDeviceOrientation(alpha, beta, gamma, cancellationToken);
        }

        /// <summary>
        /// Clears the settings made by <see cref="SetDeviceOrientation(double, double, double, CancellationToken)"/>
        /// and restores orientation control to the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task ClearDeviceOrientation(CancellationToken cancellationToken)
        {
            return this.Client.ClearDeviceOrientation(cancellationToken);
        }

        /// <summary>
        /// Flicks
        /// </summary>
        /// <param name="xCoordinate">
        /// The horizontal (X) start coordinate of the flick.
        /// </param>
        /// <param name="xOffset">
        /// The horizontal offset of the flick.
        /// </param>
        /// <param name="yCoordinate">
        /// The vertical (Y) start coordinate of the flick.
        /// </param>
        /// <param name="yOffset">
        /// The vertical offset of the flick.
        /// </param>
        /// <param name="speed">
        /// The speed of the flick.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task Flick(int xCoordinate, int xOffset, int yCoordinate, int yOffset, int speed, CancellationToken cancellationToken)
        {
            return this.Client.Flick(xCoordinate, xOffset, yCoordinate, yOffset, speed, cancellationToken);
        }

        /// <summary>
        /// Simulates a click at a position on the screen.
        /// </summary>
        /// <param name="x">
        /// The horizontal (X) coordinate at which to click.
        /// </param>
        /// <param name="y">
        /// The vertical (Y) coordinate at which to click.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task Click(int x, int y, CancellationToken cancellationToken)
        {
            return this.Client.Click(x, y, cancellationToken);
        }

        /// <inheritdoc/>
        public override Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments)
        {
            throw new NotImplementedException();
        }

        internal async Task<T> ExecuteElementAtom<T>(string atom, SeleniumElement element, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var json = JsonConvert.SerializeObject(element);

            // The element is serialized twice: first to JSON text, then that text to a JSON string
            // literal, which is also valid JavaScript. For example, the text {"a":1} is embedded
            // as "{\"a\":1}", and JSON.parse in the page turns it back into an object. The element
            // therefore reaches the atom inside the script source, not only through the argument
            // list.
            string newAtom = "var elementJson = " + JsonConvert.SerializeObject(json) + ";\n";
            newAtom += "var element = JSON.parse(elementJson);\n";

            // The atom text is placed as a callable expression, so it must evaluate to a function
            // that takes the parsed element as its only argument.
            newAtom = newAtom + "return " + atom + "(element);";

            object jsonResult = await this.Execute(newAtom, new Collection<object> { element }, cancellationToken).ConfigureAwait(false);

            // The page may return the response envelope as JSON text or as an already parsed
            // JObject, and both are reduced to one JObject. Any other shape, including null, gives
            // default(T) and not an error.
            string resultText = jsonResult as string;
            JObject result = jsonResult as JObject;
            if (resultText != null)
            {
                result = JObject.Parse(resultText);
            }

            if (result == null)
            {
                return default(T);
            }

            // The status is read with an untyped payload first, so a failure payload is read as
            // SeleniumError and never deserialized as T. Any status other than Success becomes a
            // plain Exception that carries the page's message.
            if (result.ToObject<SeleniumResponse<object>>().Status != WebDriverError.Success)
            {
                throw new Exception(result.ToObject<SeleniumResponse<SeleniumError>>().Value.Message);
            }

            return result.ToObject<SeleniumResponse<T>>().Value;
        }

        /// <summary>
        /// This is called at the start of most public members and inside ExecuteAtom, so any path
        /// that goes through ExecuteAtom also fails after Dispose.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("WebKitAutomationDriver");
            }
        }

        protected async Task<bool> IsFocused(string elementId, CancellationToken cancellationToken)
        {
            var activeElement = await this.GetActiveElement(cancellationToken).ConfigureAwait(false);
            // This compares the decimal node id text with elementId. "42" matches, but "042" or "
            // 42" does not.
            return string.Equals(((WebKitWidgetInformation)activeElement).HashCode.ToString(), elementId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Executes JavaScript code on the current element.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the result of the script.
        /// </typeparam>
        /// <param name="atom">
        /// A JavaScript fragment representing the element.
        /// </param>
        /// <param name="arguments">
        /// An object that is passed to the script as argument.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the operation. If the operation is successful,
        /// the <see cref="Task.Result"/> contains the result of calling the function.
        /// </returns>
        /// <exception cref="Exception">
        /// An error occurred while performing the operation on the selected webpage element.
        /// </exception>
        protected async Task<T> ExecuteAtom<T>(string atom, object[] arguments, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            // The document node is looked up again on every call, so the atom always runs with
            // this bound to the document that is loaded at that moment.
            var rootId = await this.Client.GetDocumentNodeId(cancellationToken).ConfigureAwait(false);
            var root = await this.Client.ResolveNode(rootId, cancellationToken).ConfigureAwait(false);
            object jsonResult = await this.Client.CallFunctionOn(root.ObjectId, atom, true, arguments, cancellationToken).ConfigureAwait(false);

            // This uses the same envelope handling as ExecuteElementAtom: a string is parsed, a
            // JObject is used as it is, and anything else yields default(T).
            string resultText = jsonResult as string;
            JObject result = jsonResult as JObject;
            if (resultText != null)
            {
                result = JObject.Parse(resultText);
            }

            if (result == null)
            {
                return default(T);
            }

            // Checking the status before reading Value keeps an error payload from being
            // deserialized as T.
            if (result.ToObject<SeleniumResponse<object>>().Status != WebDriverError.Success)
            {
                throw new Exception(result.ToObject<SeleniumResponse<SeleniumError>>().Value.Message);
            }

            return result.ToObject<SeleniumResponse<T>>().Value;
        }

        protected async Task<RemoteObject> CreateRemoteObject(object value, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var rootId = await this.Client.GetDocumentNodeId(cancellationToken).ConfigureAwait(false);
            var root = await this.Client.ResolveNode(rootId, cancellationToken).ConfigureAwait(false);

            // The value crosses to the page as JSON text and is rebuilt there with JSON.parse, so
            // it must serialize with Json.NET.
            var json = JsonConvert.SerializeObject(value);
            var atom = "function () { var json = arguments[0]; var element = JSON.parse(json); return element; }";

            // This call passes false where the other calls here pass true, and the result is cast
            // to RemoteObject. A client result of any other type throws InvalidCastException here.
            return (RemoteObject)await this.Client.CallFunctionOn(root.ObjectId, atom, false, new object[] { json }, cancellationToken).ConfigureAwait(false);
        }

        private Task<object> GetProperty(string objectId, string propertyName, CancellationToken cancellationToken)
        {
            // The property name is pasted into the function source. For example, "tagName" gives
            // function() { return this.tagName; }, so it must be a plain member name.
            var atom = "function() { return this." + propertyName + "; }";
            return this.Client.CallFunctionOn(objectId, atom, true, null, cancellationToken);
        }

        private async Task<string> GetObjectId(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            // Single throws InvalidOperationException when the definition matches no element or
            // more than one.
            var element = (await this.Find(widget, cancellationToken).ConfigureAwait(false)).Single();
            var node = await this.Client.ResolveNode((long)element.HashCode, cancellationToken).ConfigureAwait(false);

            return node.ObjectId;
        }

        /// <summary>
        /// This builds widget details from the node's property map. Each entry that is missing from
        /// the map is read afterwards directly on the node, one page call per missing value.
        /// </summary>
        private async Task<WebKitWidgetInformation> GetWidgetInformation(long element, CancellationToken cancellationToken)
        {
            var node = await this.Client.ResolveNode(element, cancellationToken).ConfigureAwait(false);
            var properties = await this.Client.GetProperties(node.ObjectId, cancellationToken).ConfigureAwait(false);
            // The attributes call takes part in the sequence, but its result is not used to fill
            // the widget.
            await this.Client.GetAttributes(element, cancellationToken).ConfigureAwait(false);

            WebKitWidgetInformation widget = new WebKitWidgetInformation
            {
                ClassName = properties.GetValueOrNull("tagName"),
                HashCode = element,
                Id = properties.GetValueOrNull("id"),
                Text = properties.GetValueOrNull("textContent")
            };

            if (widget.ClassName == null)
            {
                widget.ClassName = await this.GetProperty(node.ObjectId, "tagName", cancellationToken).ConfigureAwait(false) as string;
            }

            if (widget.Id == null)
            {
                widget.Id = await this.GetProperty(node.ObjectId, "id", cancellationToken).ConfigureAwait(false) as string;
            }

            if (widget.Text == null)
            {
                widget.Text = await this.GetProperty(node.ObjectId, "textContent", cancellationToken).ConfigureAwait(false) as string;
            }

            return widget;
        }
    }
}
