namespace Dalrilor.WebDriver.Interpreters.Interpreters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using OpenQA.Selenium;
    using Dalrilor.Automation.Calabash;
    using Dalrilor.Common.Android;
    using Dalrilor.Primitives;
    using Dalrilor.Primitives.Automation;
    using Dalrilor.Runtime;
    using Dalrilor.WebDriver.Models;
    using Dalrilor.WebDriver.Strategies;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using LocatorStrategy = Dalrilor.WebDriver.Models.LocatorStrategy;
    using WebDriverException = Dalrilor.WebDriver.WebDriverException;

    /// <summary>
    /// Implements the Selenium API
    /// </summary>
    public class SeleniumInterpreter : IInterpreter, IDisposable
    {
        /// <summary>
        /// A regex that is used to parse common XPath queries.
        /// </summary>
        private static readonly Regex CommonXPathRegex = new Regex("^//(?<ElementClass>\\*|\\w*)\\[@(?<Property>\\w*)='(?<Value>[^']*)'\\]$", RegexOptions.Compiled);

        /// <summary>
        /// A client which can be used to connect to the target phone to execute Selenium commands.
        /// </summary>
        private readonly ICommunication client;

        /// <summary>
        /// The operating system of the target device.
        /// </summary>
        private readonly MobileOperatingSystem operatingSystem;

        /// <summary>
        /// The prefix used to connect to the mobile device.
        /// </summary>
        private readonly string prefix;

        /// <summary>
        /// The Session ID. If <see langword="null"/>, we have not yet connected to the target.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// Only the constructor writes this field, so once an instance exists the retry loops in
        /// Element and AlertAction always run.
        /// </summary>
        private bool backendHandlesImplicitWait = true;
        /// <summary>
        /// Implicit wait in milliseconds, set through SetTimeout. A value of 0 disables client-side
        /// polling.
        /// </summary>
        private int implicitWaitTimeout = 0;
        /// <summary>
        /// Delay between polls in milliseconds. For example, a timeout of 1000 gives up to about
        /// five retries after the first attempt, because each retry starts only while elapsed time
        /// is still under the timeout.
        /// </summary>
        private int implicitWaitPollingInterval = 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="SeleniumInterpreter"/> class.
        /// </summary>
        /// <param name="endPoint">
        /// The <see cref="EndPoint"/> on the phone where the Selenium API is listening.
        /// </param>
        /// <param name="operatingSystem">
        /// The operating system.
        /// </param>
        public SeleniumInterpreter(EndPoint endPoint, MobileOperatingSystem operatingSystem)
            : this(new HttpCommunication(endPoint), operatingSystem)
        {
        }

        /// <summary>
        /// Chooses the URL prefix from the operating system. Android commands go under "wd/hub/"
        /// and iOS commands sit at the root, so any other value is rejected here rather than
        /// producing wrong paths later.
        /// </summary>
        public SeleniumInterpreter(ICommunication communication, MobileOperatingSystem operatingSystem)
        {
            if (communication == null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            this.client = communication;
            // Always cleared, so Element and AlertAction poll on the client side whenever
            // implicitWaitTimeout is above zero. With the default timeout of 0 the loop body never
            // runs and a single request decides the result.
            this.backendHandlesImplicitWait = false;

            switch (operatingSystem)
            {
                case MobileOperatingSystem.Android:
                    this.prefix = "wd/hub/";
                    break;

                case MobileOperatingSystem.iOS:
                    this.prefix = string.Empty;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(operatingSystem));
            }

            this.operatingSystem = operatingSystem;
        }

        /// <summary>
        /// Gets or sets the strategy factory. The strategy factory is used to determine which elements to return when
        /// the underlying driver returns an image showing a user interface. For instance, when the screen contains a button
        /// and the <see cref="SeleniumInterpreter"/> is called to find this button, the <see cref="StrategyFactory"/> determines
        /// whether the image or the accessibility name of the button element is returned.
        /// </summary>
        public StrategyFactory StrategyFactory { get; private set; }

        public void Dispose()
        {
        }

        public async Task AcceptAlert(CancellationToken cancellationToken)
        {
            await this.AlertAction<object>("alert/accept", string.Empty, cancellationToken).ConfigureAwait(false);
        }

        public async Task Back(CancellationToken cancellationToken)
        {
            // On iOS this looks for an element named "Back" and taps it. Element throws when none
            // is found within the implicit wait, so the empty check below only covers an empty id.
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                // Perform a long tap on the back button to trigger the <code>IWidgetContainer.Back</code> method of the
                // <code>IUITreeContainer</code> containing the button.
                string element = (await this.Element(new ElementRequest() { Using = LocatorStrategy.XPath, Value = "//*[@name='Back']" }, cancellationToken).ConfigureAwait(false)).Element;

                if (!string.IsNullOrEmpty(element))
                {
                    await this.Click(element, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                await this.SendKeyCode(KeyCode.AndroidBack, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task ClearText(string elementId, CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/element/:id/clear
            string result = await this.ExecuteSessionCommand($"element/{elementId}/clear", new { elementId }, cancellationToken).ConfigureAwait(false);

            this.UnwrapResponse<object>(result, true);
        }

        public async Task Click(string elementId, CancellationToken cancellationToken)
        {
            ////POST /session/:sessionId/element/:id/click
            string response = await this.ExecuteSessionCommand($"element/{elementId}/click", new { elementId }, cancellationToken).ConfigureAwait(false);

            this.UnwrapResponse<object>(response, true);
        }

        public virtual Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tap something on the screen with defined coordinate.
        /// </summary>
        /// <param name="request"><see cref="ClickByCoordinateRequest"/> containing the click coordinate.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>Task.</returns>
        public async Task Click(ClickByCoordinateRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                // A zero-second touch-and-hold acts as a plain tap at the coordinate.
                var secondsToPress = 0;

                // POST /session/:sessionId/wda/touchAndHold
                string result = await this.ExecuteSessionCommand("wda/touchAndHold", new { x = request.X, y = request.Y, duration = secondsToPress }, cancellationToken).ConfigureAwait(false);
                this.UnwrapResponse<object>(result, true);
            }
            else
            {
                // manner of appium driver
                // POST /session/:sessionId/appium/tap
                string result = await this.ExecuteSessionCommand("appium/tap", new { x = request.X, y = request.Y }, cancellationToken).ConfigureAwait(false);
                this.UnwrapResponse<object>(result, true);
            }
        }

        /// <summary>
        /// Dismisses the on-screen keyboard.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task DismissKeyboard(CancellationToken cancellationToken)
        {
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                //// POST /session/:sessionId/wda/keyboard/dismiss
                string result = await this.ExecuteSessionCommand("wda/keyboard/dismiss", null, cancellationToken).ConfigureAwait(false);
                this.UnwrapResponse<object>(result, true);
            }
            else
            {
                // On Android the keyboard is dismissed with the back key, which may also navigate
                // back if no keyboard is shown.
                await this.SendKeyCode(KeyCode.AndroidBack, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DoubleClick(string elementId, CancellationToken cancellationToken)
        {
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                //// POST /session/:sessionId/element/:id/doubleTap
                string result = await this.ExecuteSessionCommand($"element/{elementId}/doubleTap", new { elementId }, cancellationToken).ConfigureAwait(false);

                this.UnwrapResponse<object>(result, true);
            }
            else
            {
                // Android has no double-tap call here, so two separate clicks are sent. Their
                // timing depends on round-trip latency.
                await this.Click(elementId, cancellationToken).ConfigureAwait(false);
                await this.Click(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task OpenNotifications(CancellationToken cancellationToken)
        {
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                throw new NotSupportedException();
            }
            else
            {
                //// POST /session/:sessionId/appium/device/open_notifications
                string result = await this.ExecuteSessionCommand("appium/device/open_notifications", new { }, cancellationToken).ConfigureAwait(false);
                this.UnwrapResponse<object>(result, true);
            }
        }

        public async Task<WebElement> Element(ElementRequest request, CancellationToken cancellationToken)
        {
            SeleniumResponse<WebElement> response = null;
            Exception lastException = null;

            try
            {
                response = await this.ExecuteSessionCommandAndUnwrap<WebElement>("element", this.TransformElementRequest(request), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                lastException = ex;
            }

            // Simulate the behavior for implicit waits; if the backend does not handle implicit waits in a user-friendly
            // way, retry the request every 200ms (or another user-configurable poll interval), until the request succeeds
            // or the specified timeout has been reached.
            //
            // For instance, if we execute the command /element?xpath=//*[text()=”More info…"]
            // When the backend can handle implicit waits, this command returns as soon as an element with text ‘More info..’ is found. If no such element is found within 10 seconds, the backend returns an error.
            // If the backend does not, 
            // the command returns as soon as the element is found. If the element is not on the page, it polls repeatedly for the element, and returns
            // an error 10 seconds after the request is sent to the backend server.
            if (!this.backendHandlesImplicitWait)
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                // The stopwatch starts after the first attempt, so the worst-case wait is the
                // first request plus the timeout plus one last poll and request. A thrown
                // exception leaves response as it was (or null), so that failure is retried as
                // well.
                while (watch.Elapsed.TotalMilliseconds < this.implicitWaitTimeout
                    && (response == null || response.Status == WebDriverError.NoSuchElement))
                {
                    // Cancelling the token ends the wait through TaskCanceledException from
                    // Task.Delay, which leaves this method without reaching the checks below.
                    await Task.Delay(TimeSpan.FromMilliseconds(this.implicitWaitPollingInterval), cancellationToken).ConfigureAwait(false);
                    // Cleared before each retry so that only the last attempt's exception is
                    // rethrown. Otherwise a success after an earlier failure would still throw.
                    lastException = null;

                    try
                    {
                        response = await this.ExecuteSessionCommandAndUnwrap<WebElement>("element", this.TransformElementRequest(request), cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                    }
                }
            }

            // If there was any remaining error, throw it.
            if (lastException != null)
            {
                // Rethrowing with "throw lastException" resets the exception's stack trace to this
                // line.
                throw lastException;
            }

            if (response == null)
            {
                throw new WebDriverException(WebDriverError.UnknownError);
            }

            if (response.Status != WebDriverError.Success)
            {
                throw new WebDriverException(response.Status);
            }

            return response.Value;
        }

        public async Task<IEnumerable<WebElement>> Elements(ElementRequest request, CancellationToken cancellationToken)
        {
            SeleniumResponse<IEnumerable<WebElement>> response = await this.ExecuteSessionCommandAndUnwrap<IEnumerable<WebElement>>("elements", this.TransformElementRequest(request), cancellationToken).ConfigureAwait(false);

            if (response == null)
            {
                throw new WebDriverException(WebDriverError.UnknownError);
            }

            if (response.Status != WebDriverError.Success)
            {
                throw new WebDriverException(response.Status);
            }

            return response.Value;
        }

        public async Task<object> Execute(ExecuteRequest executeRequest, CancellationToken cancellationToken)
        {
            ////POST /session/:sessionId/execute/sync
            string result = await this.ExecuteSessionCommand("execute/sync", executeRequest, cancellationToken).ConfigureAwait(false);

            return this.UnwrapResponse<object>(result, true);
        }

        /// <summary>
        /// Flick gesture on the specified coordinate.
        /// </summary>
        /// <param name="request"><see cref="FlickRequest"/> containing the flick information.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns> A task that represents the asynchronous operation.</returns>
        public async Task Flick(FlickRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            int? startX = request.XCoordinate;
            int? startY = request.YCoordinate;
            int? endX = request.XCoordinate + request.XOffset;
            int? endY = request.YCoordinate + request.YOffset;
            int? xAjustment = endX - startX;
            int? yAjustment = endY - startY;
            // Float arithmetic on the deltas. For example, offsets of 30 and 40 give a distance of
            // 50. Offsets are end minus start, so .Value throws when either coordinate or offset
            // is null.
            double distance = Math.Sqrt(((float)xAjustment.Value * (float)xAjustment.Value) + ((float)yAjustment.Value * (float)yAjustment.Value));

            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                // A zero duration is sent to the iOS drag command, and the computed distance goes
                // unused on this path.
                var secondsToPress = 0;

                // POST /session/:sessionId/wda/dragfromtoforduration
                await this.ExecuteSessionCommand(
                    "wda/dragfromtoforduration",
                    new { fromX = startX, fromY = startY, toX = endX, toY = endY, duration = secondsToPress },
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Duration is distance divided by speed and truncated. For example, 50 / 0.1 gives
                // 500 ms. A speed of zero gives infinity or NaN, and casting that to int does not
                // give a meaningful duration.
                int swipeDurationMs = (int)(distance / request.Speed);

                ////POST /session/:sessionId/touch/perform
                await this.ExecuteSessionCommand(
                    "touch/perform",
                    new { startX = startX, startY = startY, toX = endX, toY = endY, duration = swipeDurationMs },
                    cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<string>> GetAlertButtons(CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/wda/alert/buttons
            string result = await this.ExecuteSessionCommand("wda/alert/buttons", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<string[]>(result, true);
        }

        public async Task ClickAlertButton(string button, CancellationToken cancellationToken)
        {
            ////POST /session/:sessionId/alert/accept - Accepts the currently displayed alert dialog. 
            await this.AlertAction<object>("alert/accept", new { name = button }, cancellationToken).ConfigureAwait(false);
        }

        public async Task DismissAlert(CancellationToken cancellationToken)
        {
            ////POST /session/:sessionId/alert/dismiss
            await this.AlertAction<object>("alert/dismiss", string.Empty, cancellationToken).ConfigureAwait(false);
        }
        //// ALERTS ////

        public async Task<string> GetAlertText(CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/alert/text
            string result = await this.ExecuteSessionCommand("alert/text", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<string>(result, true);
        }

        public async Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken)
        {
            string methodSegment = null;

            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                //// GET /session/:sessionId/element/:id/displayed
                methodSegment = $"element/{elementId}/displayed";
            }
            else
            {
                //// UiAutomator mode
                //// GET /session/:sessionId/element/:id/attribute/displayed
                methodSegment = $"element/{elementId}/attribute/displayed";
            }

            string result = await this.ExecuteSessionCommand(methodSegment, cancellationToken).ConfigureAwait(false);

            // The response body is parsed twice. The status is checked first so that a non-success
            // result returns false instead of throwing, but GetResponseValue is still called with
            // throwOnError true.
            return JsonConvert.DeserializeObject<SeleniumResponse<object>>(result).Status == WebDriverError.Success
                    && this.GetResponseValue<bool>(result, true);
        }

        /// <summary>
        /// Get element by coordinates
        /// </summary>
        /// <param name="x">The horizontal component of the source element.</param>
        /// <param name="y">The vertical component of the source element.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The specified element.</returns>
        public async Task<Tuple<string, IEnumerable<SourceElement>>> GetElementByCoordinatesAsync(int x, int y, CancellationToken cancellationToken)
        {
            object sourceObject = await this.GetSource(cancellationToken).ConfigureAwait(false);
            // Anything other than a WebDriverAgentSourceElement array yields null, so callers must
            // handle a null tuple.
            WebDriverAgentSourceElement[] roots = sourceObject as WebDriverAgentSourceElement[];

            if (roots == null)
            {
                return null;
            }

            // Desc order by z-index, the front element is near to the end user.
            Func<SourceElement, bool> contains = element =>
            {
                if (element != null)
                {
                    if (x >= element.Rectangle.Left && x <= element.Rectangle.Right && y >= element.Rectangle.Top && y <= element.Rectangle.Bottom)
                    {
                        return element.Visible;
                    }
                }

                return false;
            };

            // Find every root elements, first with coordinate containing or first one.
            SourceElement currentElement = roots.Where(root => contains(root)).OrderBy(root => Array.IndexOf(roots, root)).FirstOrDefault() ?? roots.First();
            while (true)
            {
                // Among the children that contain the point, the last in document order wins,
                // treating later siblings as drawn on top. The walk descends until no child
                // contains the point, so the deepest hit is returned.
                var containingChildren = currentElement.Children.Where(element => contains(element)).OrderByDescending(element => Array.IndexOf(currentElement.Children.ToArray(), element));
                if (containingChildren.Count() > 0)
                {
                    currentElement = containingChildren.First();
                }
                else
                {
                    break;
                }
            }

            return new Tuple<string, IEnumerable<SourceElement>>(currentElement?.ElementId, new List<SourceElement>() { currentElement });
        }

        /// <summary>
        /// Get element
        /// </summary>
        /// <param name="elementId">
        /// The element ID of the element to return.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// The specified element.
        /// </returns>
        public async Task<IWidgetInformation> GetElement(string elementId, CancellationToken cancellationToken)
        {
            // Two requests are made, so the rectangle and the text may reflect different screen
            // states.
            Rectangle rectangle = await this.GetRectangle(elementId, cancellationToken).ConfigureAwait(false);

            string text = await this.GetText(elementId, cancellationToken).ConfigureAwait(false);

            return new WebDriverWidgetInformation { Rectangle = rectangle, Id = elementId, Text = text };
        }

        public async Task<LocationResponse> GetLocation(string elementId, CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/element/:id/location
            string result = await this.ExecuteSessionCommand($"element/{elementId}/location", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<LocationResponse>(result, true);
        }

        public async Task<string> GetName(string elementId, CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/element/:id/name
            string result = await this.ExecuteSessionCommand($"element/{elementId}/name", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<string>(result, true);
        }

        public Task<IDictionary<string, object>> GetProperties(string elementId, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<object> GetProperty(string elementId, string propertyName, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task SetProperty(string elementId, string propertyName, object propertyValue, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public async Task<SizeResponse> GetSize(string elementId, CancellationToken cancellationToken)
        {
            //// REST API spec v2.1.0
            //// WDA (iOS driver): GET /session/:sessionId/element/:id/rect
            //// Appium (Andriod UiAutomator driver): GET /session/:sessionId/element/:id/size
            string path = this.operatingSystem == MobileOperatingSystem.iOS ? $"element/{elementId}/rect" : $"element/{elementId}/size";
            string result = await this.ExecuteSessionCommand(path, cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<SizeResponse>(result, true);
        }

        public async Task<object> GetSource(CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/source
            string result = await this.ExecuteSessionCommand("source", cancellationToken).ConfigureAwait(false);

            // "{\"Status\":0,\"SessionId\":null,\"Value\":\"<?xml version=\\\"1.0\\\" encoding=\\\"UTF-8\\\"? ....
            // string.Format("{{\"Status\":0,\"SessionId\":null,\"Value\":\"<UIAElement type=\"UIAApplication\" ..\"}}", this.valueString);
            string xmlValues = this.GetResponseValue<string>(result, true);
            // Some backends wrap the XML in a second JSON envelope, so when the first value
            // doesn't start with the XML declaration it is unwrapped once more. A value that is
            // neither XML nor JSON throws from JObject.Parse.
            if (!xmlValues.StartsWith("<?xml"))
            {
                xmlValues = this.GetResponseValue<string>(xmlValues, true);
            }

            XDocument xmlRoot = XDocument.Parse(xmlValues);
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                return new[] { new WebDriverAgentElement(null, xmlRoot.Root).ToWebDriverAgentSourceElement() };
            }

            if (this.operatingSystem == MobileOperatingSystem.Android)
            {
                // The Android tree uses the first descendant of the root, not the root itself.
                // This throws InvalidOperationException if the root has no child elements.
                return new[] { new UIAutomatorElement(null, xmlRoot.Root.Descendants().First()).ToWebDriverAgentSourceElement() };
            }

            // Reached only for an operating system other than Android or iOS, which the
            // constructor already rejects.
            return result;
        }

        public async Task<string> GetText(string elementId, CancellationToken cancellationToken)
        {
            ////GET /session/:sessionId/element/:id/text
            string result = await this.ExecuteSessionCommand($"element/{elementId}/text", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<string>(result, true);
        }

        /// <summary>
        ///  获取元素 rect
        /// </summary>
        public async Task<Models.RectResponse> GetRect(string elementId, CancellationToken cancellationToken)
        {
            // GET /session/:sessionId/element/:id/rect
            string result = await this.ExecuteSessionCommand($"element/{elementId}/rect", cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<Models.RectResponse>(result, true);
        }

        public async Task<Rectangle> GetRectangle(string elementId, CancellationToken cancellationToken)
        {
            Models.RectResponse rect = await this.GetRect(elementId, cancellationToken).ConfigureAwait(false);

            // Throws NullReferenceException if the response has no value.
            return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public Task<string> GetUrl(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public async Task<WindowSize> GetWindowSize(CancellationToken cancellationToken)
        {
            //// REST API spec v2.0.0
            //// WDA (iOS driver): GET /session/:sessionId/window/size
            //// Appium (Andriod UiAutomator driver): GET /session/:sessionId/window/currentWidow/size
            string path = this.operatingSystem == MobileOperatingSystem.iOS ? "window/size" : "window/currentWidow/size";
            string result = await this.ExecuteSessionCommand(path, cancellationToken).ConfigureAwait(false);

            return this.GetResponseValue<WindowSize>(result, true);
        }

        /// <summary>
        /// Long tap an element
        /// </summary>
        /// <param name="elementId">The ID of the element.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public async Task LongClick(string elementId, CancellationToken cancellationToken)
        {
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                // Note: The duration and wait parameter don't seem to be supported (at least not in WDA 1.34).
                // When the old WDA API was used (in iOS interpreter 1.x), these were implemented.
                string response = await this.ExecuteSessionCommand($"wda/element/{elementId}/touchAndHold", new { duration = 2 }, cancellationToken).ConfigureAwait(false);

                this.UnwrapResponse<object>(response, true);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public Task NavigateTo(string url, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public async Task ScrollToVisible(string elementId, CancellationToken cancellationToken)
        {
            // Not limited to iOS, even though the path is a WDA route.
            await this.ExecuteSessionCommand($"wda/element/{elementId}/scroll", new { toVisible = true, name = elementId }, cancellationToken).ConfigureAwait(false);
        }

        public async Task ScrollTo(string elementId, ScrollToRequest scrollToRequest, CancellationToken cancellationToken)
        {
            if (scrollToRequest == null)
            {
                throw new ArgumentNullException(nameof(scrollToRequest));
            }

            // Element throws when the target is not found, so the null check below only catches a
            // null value in a successful response.
            WebElement element = await this.Element(new ElementRequest() { Using = scrollToRequest.Using, Value = scrollToRequest.Value }, cancellationToken).ConfigureAwait(false);

            if (element == null)
            {
                throw new InvalidOperationException($"The element with xpath {scrollToRequest.Value} is not present.");
            }

            Rectangle elementRectangle = await this.GetRectangle(element.Element, cancellationToken).ConfigureAwait(false);

            Rectangle visible = await this.GetRectangle(elementId, cancellationToken).ConfigureAwait(false);

            // Also stops on cancellation without throwing. Both rectangles are refetched after
            // each drag, because the scroll moves the target relative to the container.
            while (!visible.IntersectsWith(elementRectangle) && !cancellationToken.IsCancellationRequested)
            {
                var step = AutomationDriverBase.GetScrollStep(visible, elementRectangle);
                if (step == null)
                {
                    break;
                }

                var fromX = step.Item1.X;
                var fromY = step.Item1.Y;
                // The drag is vertical only: toX repeats fromX and the horizontal part of the step
                // is dropped.
                var toY = step.Item2.Y;

                await this.ExecuteSessionCommand(
                    $"wda/element/{elementId}/dragfromtoforduration",
                    new { fromX, fromY, toX = fromX, toY },
                    cancellationToken).ConfigureAwait(false);

                elementRectangle = await this.GetRectangle(element.Element, cancellationToken).ConfigureAwait(false);
                visible = await this.GetRectangle(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SendKeys(IEnumerable<string> keys, CancellationToken cancellationToken)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            var value = this.GetSendKeysToElementPayload(keys);

            string path = "keys";
            if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                path = "wda/keys";
            }

            //// The response does not contain any values.
            await this.ExecuteSessionCommand(path, value, cancellationToken).ConfigureAwait(false);
        }

        public async Task SetValue(string elementId, ValueRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var requestObject = this.GetSendKeysToElementPayload(request.Value);

            ////POST /session/:sessionId/element/:id/value
            string result = await this.ExecuteSessionCommand($"element/{elementId}/value", requestObject, cancellationToken).ConfigureAwait(false);

            this.UnwrapResponse<object>(result, true);
        }

        public async Task GoToHomeScreen(CancellationToken cancellationToken)
        {
            // Sent without the session prefix, so it does not require a session.
            string result = await this.ExecuteGlobalCommand("wda/homescreen", null, cancellationToken).ConfigureAwait(false);

            this.UnwrapResponse<object>(result, true);
        }

        public Task Submit(string elementId, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IList<Dalrilor.Runtime.Performance.PerformanceMetric>> GetPerfomanceData(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public async Task SendKeyCode(KeyCode keyCode, CancellationToken cancellationToken)
        {
            var payload = new
            {
                name = keyCode,
            };

            // POST /session/:sessionId/appium/device/press_keycode
            await this.ExecuteSessionCommand("appium/device/press_keycode", payload, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Set a series of configuration options that are used with WebDriver server.
        /// </summary>
        /// <param name="timeout">The implicit timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The asynchronous task.</returns>
        public Task SetTimeout(SetTimeoutRequest timeout, CancellationToken cancellationToken)
        {
            if (timeout == null)
            {
                throw new ArgumentNullException(nameof(timeout));
            }

            if (timeout.Implicit.HasValue)
            {
                this.implicitWaitTimeout = timeout.Implicit.Value;
            }

            return Task.CompletedTask;
        }

        public Task<object> PerformOperation(string elementId, string operation, Collection<object> arguments, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Apply a series of configuration options that are used with WDA (iOS) or Appium (Andriod UiAutomator) driver service.
        /// </summary>
        /// <param name="settings">A collection of key-value pairs of setting.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task ApplySettings(Dictionary<string, object> settings, CancellationToken cancellationToken)
        {
            // POST /session/:sessionId/appium/settings
            await this.ExecuteSessionCommand("appium/settings", new { settings = settings }, cancellationToken).ConfigureAwait(false);
        }

        internal object GetSendKeysToElementPayload(IEnumerable<string> keys)
        {
            object requestObject;

            if (this.operatingSystem == MobileOperatingSystem.Android)
            {
                requestObject = new
                {
                    value = string.Concat(keys),
                    replace = true,
                };
            }
            else
            {
                // iOS receives the keys split into one-character strings. For example, ["ab","c"]
                // becomes ["a","b","c"]. Android receives a single concatenated string with
                // replace set to true.
                var newKeys = new Collection<string>();
                foreach (string key in keys)
                {
                    for (int i = 0; i < key.Length; i++)
                    {
                        char value = key[i];
                        newKeys.Add(value.ToString());
                    }
                }

                requestObject = new ValueRequest
                {
                    Value = newKeys,
                };
            }

            return requestObject;
        }

        /// <summary>
        /// Unwrap the response from the command. This gets the response, tests the status and returns the value of the request.
        /// </summary>
        /// <typeparam name="T">
        /// The type the response object should be deserialized to.
        /// </typeparam>
        /// <param name="result">
        /// The response of the HTTP request.
        /// </param>
        /// <param name="throwOnError">
        /// A value indicating whether to throw if the server returns an error.
        /// </param>
        /// <returns>
        /// The value of the command.
        /// </returns>
        internal T GetResponseValue<T>(string result, bool throwOnError = true)
        {
            return this.UnwrapResponse<T>(result, throwOnError).Value;
        }

        /// <summary>
        /// Unwraps a response by checking the status, returns the SeleniumResponse.
        /// </summary>
        /// <typeparam name="T">
        /// The type the response object should be deserialized to.
        /// </typeparam>
        /// <param name="result">
        /// The response of the HTTP request.
        /// </param>
        /// <param name="throwOnError">
        /// A value indicating whether to throw if the server returns an error.
        /// </param>
        /// <returns>
        /// The value of the command.
        /// </returns>
        internal SeleniumResponse<T> UnwrapResponse<T>(string result, bool throwOnError = true)
        {
            // Status is matched case-insensitively because the name's case can differ between
            // servers. When no Status property exists, status is null and no error is raised here.
            var status = JObject.Parse(result)
                    .Properties()
                    .Where(p => p.Name.Equals("Status", StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault()?.Value.ToObject<WebDriverResult>();

            // It is possible that the request succeeded, but there was an error calling the 'element/:id/value'.
            // For instance: The element referenced may not have a reference, or may not support one.
            // Also see https://code.google.com/p/selenium/wiki/JsonWireProtocol#/session/:sessionId/element/:id/value
            if (throwOnError && status.HasValue && status != WebDriverResult.Success)
            {
                SeleniumResponse<object> response = JsonConvert.DeserializeObject<SeleniumResponse<object>>(result);

                // Sometimes, the exception is a serialized NSError, which looks like
                // NSLocalizedDescription=Failed to scroll to visible (by AXFrame) after 10 swipes
                // We don't care about the syntax, but only want the error message included in the
                // serialized NSError
                Regex regex = new Regex(".*{.*NSLocalizedDescription=(.*).*}.*");
                var valueString = response.Value?.ToString();
                var message = valueString;

                if (valueString != null && regex.IsMatch(valueString))
                {
                    var match = regex.Match(valueString);

                    if (match.Groups.Count == 2)
                    {
                        message = match.Groups[1].Value;
                    }
                }

                // The thrown status comes from the deserialized response, which may differ from
                // the Status value tested above if the JSON has casing variants of that name.
                throw new WebDriverException(response.Status, message);
            }

            return JsonConvert.DeserializeObject<SeleniumResponse<T>>(result);
        }

        /// <summary>
        /// Transforms a XPath and element name to match the UiAutomator syntax.
        /// </summary>
        /// <param name="request">
        /// The user's request.
        /// </param>
        /// <returns>
        /// The transformed request.
        /// </returns>
        internal object TransformElementRequest(ElementRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (this.operatingSystem == MobileOperatingSystem.Android)
            {
                return new
                {
                    @using = request.Using.ToString().ToLowerInvariant(),
                    value = request.Value,
                    className = string.Empty,
                };
            }
            else if (this.operatingSystem == MobileOperatingSystem.iOS)
            {
                if (request.Using == LocatorStrategy.XPath)
                {
                    Match xpathMatch = CommonXPathRegex.Match(request.Value);

                    if (xpathMatch.Success)
                    {
                        string elementClass = xpathMatch.Groups["ElementClass"].Value;
                        string propertyName = xpathMatch.Groups["Property"].Value;
                        string propertyValue = xpathMatch.Groups["Value"].Value;

                        // This rewrites the caller's request object in place, so a reused request
                        // keeps the predicate form afterwards.
                        request.Using = LocatorStrategy.PredicateString;

                        if (elementClass == "*")
                        {
                            // The value cannot contain a single quote because the regex excludes
                            // it, so wrapping it in quotes does not break the predicate.
                            request.Value = $"{propertyName} == '{propertyValue}'";
                        }
                        else
                        {
                            request.Value = $"type == '{elementClass}' AND {propertyName} == '{propertyValue}'";
                        }
                    }
                }

                return request;
            }

            throw new InvalidOperationException("Invalid operating system");
        }

        internal async Task<string> GetSessionId(CancellationToken cancellationToken)
        {
            // The session is created lazily on the first command and then cached for the lifetime
            // of the instance. Concurrent first calls may each open a session.
            if (this.sessionId == null)
            {
                SeleniumInterpreterEventSource.Instance.ConnectingToSession();

                if (this.operatingSystem == MobileOperatingSystem.Android)
                {
                    // Android always opens a new session with empty capabilities. The settings
                    // call below goes through ExecuteSessionCommand, which works because sessionId
                    // has just been assigned.
                    var response = await this.client.PostAsync(this.prefix + "session", new StringContent("{\"capabilities\": { } }"), cancellationToken).ConfigureAwait(false);
                    var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var result = JsonConvert.DeserializeObject<SeleniumResponse<object>>(resultContent);
                    this.sessionId = result.SessionId;
                    // Makes the Android backend exclude invisible elements from lookups and from
                    // the source tree.
                    await this.ApplySettings(new() { { "allowInvisibleElements", false } }, cancellationToken).ConfigureAwait(false);
                }
                else if (this.operatingSystem == MobileOperatingSystem.iOS)
                {
                    // Try to get the current session ID (since WDA 1.0.0)
                    using (var response = await this.client.GetAsync("/status", cancellationToken).ConfigureAwait(false))
                    {
                        var status = JsonConvert.DeserializeObject<SeleniumResponse<object>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        this.sessionId = status.SessionId;
                    }

                    // WDA 0.x uses no session ID when a session is openened without specifying a session id
                    // In this case, create the session and get the default session id.
                    // Note that sessions are not destroyed (for the moment).
                    if (this.sessionId == null)
                    {
                        // Falls back to creating a session when /status reports none.
                        var response = await this.CreateSession(cancellationToken).ConfigureAwait(false);
                        this.sessionId = response.SessionId;
                    }

                    if (this.sessionId == null)
                    {
                        throw new InvalidOperationException("Could not get the default session ID");
                    }
                }

                SeleniumInterpreterEventSource.Instance.ConnectedToSession(this.sessionId);
            }

            return this.sessionId;
        }

        protected async Task<T> AlertAction<T>(string path, object payload, CancellationToken cancellationToken)
        {
            SeleniumResponse<T> response = null;
            Exception lastException = null;

            try
            {
                response = await this.ExecuteSessionCommandAndUnwrap<T>(path, payload, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                lastException = ex;
            }

            // Simulate the behavior for implicit waits; if the backend does not handle implicit waits in a user-friendly
            // way, retry the request every 200ms (or another user-configurable poll interval), until the request succeeds
            // or the specified timeout has been reached.
            //
            // For instance, if we execute the command /element?xpath=//*[text()=”More info…"]
            // When the backend can handle implicit waits, this command returns as soon as an element with text ‘More info..’ is found. If no such element is found within 10 seconds, the backend returns an error.
            // If the backend does not, 
            // the command returns as soon as the element is found. If the element is not on the page, it polls repeatedly for the element, and returns
            // an error 10 seconds after the request is sent to the backend server.
            if (!this.backendHandlesImplicitWait)
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                // Same retry scheme as Element, except it keeps polling while the status is
                // NoSuchAlert rather than NoSuchElement.
                while (watch.Elapsed.TotalMilliseconds < this.implicitWaitTimeout
                    && (response == null || response.Status == WebDriverError.NoSuchAlert))
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(this.implicitWaitPollingInterval), cancellationToken).ConfigureAwait(false);
                    lastException = null;

                    try
                    {
                        response = await this.ExecuteSessionCommandAndUnwrap<T>(path, payload, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                    }
                }
            }

            // If there was any remaining error, throw it.
            if (lastException != null)
            {
                throw lastException;
            }

            if (response == null)
            {
                throw new WebDriverException(WebDriverError.UnknownError);
            }

            if (response.Status != WebDriverError.Success)
            {
                throw new WebDriverException(response.Status);
            }

            return response.Value;
        }

        /// <summary>
        /// Executes a command, and unwraps the response.
        /// </summary>
        /// <typeparam name="T">
        /// The type the response object should be deserialized to.
        /// </typeparam>
        /// <param name="path">
        /// The path to the command.
        /// </param>
        /// <param name="payload">
        /// The post data to send to the path.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// The response to the method.
        /// </returns>
        protected async Task<SeleniumResponse<T>> ExecuteSessionCommandAndUnwrap<T>(string path, object payload, CancellationToken cancellationToken)
        {
            string result = await this.ExecuteSessionCommand(path, payload, cancellationToken).ConfigureAwait(false);

            return this.UnwrapResponse<T>(result, true);
        }

        /// <summary>
        /// Executes a command on a session.
        /// </summary>
        /// <param name="path">
        /// The path of the resource.
        /// </param>
        /// <param name="value">
        /// The POST field of the request.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// The response from the server.
        /// </returns>
        private async Task<string> ExecuteSessionCommand(string path, object value, CancellationToken cancellationToken)
        {
            var sessionId = await this.GetSessionId(cancellationToken).ConfigureAwait(false);
            // Every session command goes through a POST with a JSON body. A null value is
            // serialized as the text "null".
            return await this.ExecuteGlobalCommand($"{this.prefix}session/{sessionId}/{path}", value, cancellationToken).ConfigureAwait(false);
        }

        private async Task<string> ExecuteGlobalCommand(string path, object value, CancellationToken cancellationToken)
        {
            var serializedValue = JsonConvert.SerializeObject(value);
            StringContent postContent = new StringContent(serializedValue, Encoding.UTF8);
            string response = null;

            try
            {
                SeleniumInterpreterEventSource.Instance.ExecutingCommand(path, serializedValue);
                // The HTTP status code is not checked. Errors are detected only from the JSON
                // Status field in UnwrapResponse.
                var message = await this.client.PostAsync(path, postContent, cancellationToken).ConfigureAwait(false);
                response = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                SeleniumInterpreterEventSource.Instance.ExecutedCommand(path, response);
            }
            catch (Exception ex)
            {
                SeleniumInterpreterEventSource.Instance.CommandFailed(path, ex.Message);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Executes a command on a session using GET.
        /// </summary>
        /// <param name="path">
        /// The path of the resource.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// The response from the server.
        /// </returns>
        private async Task<string> ExecuteSessionCommand(string path, CancellationToken cancellationToken)
        {
            var sessionId = await this.GetSessionId(cancellationToken).ConfigureAwait(false);

            string response = null;
            string url = $"{this.prefix}session/{sessionId}/{path}";
            try
            {
                SeleniumInterpreterEventSource.Instance.ExecutingCommand(url, null);
                var message = await this.client.GetAsync(url, cancellationToken).ConfigureAwait(false);
                response = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                SeleniumInterpreterEventSource.Instance.ExecutedCommand(url, response);
            }
            catch (Exception ex)
            {
                SeleniumInterpreterEventSource.Instance.CommandFailed(url, ex.Message);
                throw;
            }

            return response;
        }

        private async Task<SeleniumResponse<object>> CreateSession(CancellationToken cancellationToken)
        {
            using (var response = await this.client.PostAsync("/session", new Dalrilor.Vnc.iOS.JsonContent(new { capabilities = new { alwaysMatch = new { } } }), cancellationToken).ConfigureAwait(false))
            {
                return JsonConvert.DeserializeObject<SeleniumResponse<object>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
