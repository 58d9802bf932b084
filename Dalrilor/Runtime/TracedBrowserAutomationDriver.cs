using Dalrilor.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Records all calls made to a <see cref="IBrowserAutomationDriver"/> object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class TracedBrowserAutomationDriver : TracedAutomationDriver, IBrowserAutomationDriver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TracedBrowserAutomationDriver"/> class.
        /// </summary>
        /// <param name="inner">
        /// The <see cref="IBrowserAutomationDriver"/> to trace.
        /// </param>
        public TracedBrowserAutomationDriver(IBrowserAutomationDriver inner)
            : base(inner)
        {
            // This check runs only after the base constructor has already been given inner, so a
            // null inner reaches the base first.
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // Kept as the typed interface so each call below goes straight to the browser members
            // without a cast. The base class's Inner is still what names the trace.
            this.InnerBrowserAutomationDriver = inner;
        }

        /// <summary>
        /// Gets the <see cref="IBrowserAutomationDriver"/> inside this
        /// <see cref="TracedBrowserAutomationDriver"/>.
        /// </summary>
        public IBrowserAutomationDriver InnerBrowserAutomationDriver { get; private set; }

        /// <summary>
        /// Gets the URL of the web page which is currently being tested.
        /// </summary>
        public Uri Url
        {
            // Property reads are passed through without a Tracer, so they never show up in the
            // timing log.
            get
            {
                return this.InnerBrowserAutomationDriver.Url;
            }
        }

        /// <summary>
        /// Closes the test browser.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which returns when the test browser has closed.
        /// </returns>
        public async Task Close()
        {
            // Every traced call names the wrapped object's runtime type, so the log shows which
            // concrete driver handled it rather than this wrapper. The using block disposes the
            // Tracer even when the inner call throws or is cancelled, so failed calls are still
            // closed in the log.
            using (new Tracer(this.Inner.GetType(), nameof(this.Close)))
            {
                // Awaiting inside the using keeps the Tracer open until the inner task finishes,
                // so the recorded span covers the whole operation. ConfigureAwait(false) means the
                // Tracer may be disposed on a thread-pool thread instead of the caller's context.
                await this.InnerBrowserAutomationDriver.Close().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Goes forward to the page which was visited by clicking back before.
        /// </summary>
        public void Forward()
        {
            // Synchronous pass-through: the span is exactly the duration of the inner call.
            using (new Tracer(this.Inner.GetType(), nameof(this.Forward)))
            {
                this.InnerBrowserAutomationDriver.Forward();
            }
        }

        /// <summary>
        /// Gets the <see cref="IWidget"/> tree of the currently loaded web page.
        /// </summary>
        /// <returns>
        /// The <see cref="IWidget"/> tree.
        /// </returns>
        public async Task<IWidget> GetRootWidget()
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetRootWidget)))
            {
                // The result is returned unchanged. Only the call is traced, not the returned
                // widget tree.
                return await this.InnerBrowserAutomationDriver.GetRootWidget().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hovers the mouse over the widget specified by <paramref name="widget"/>.
        /// </summary>
        /// <param name="widget">The widget to hover the mouse over.</param>
        /// <param name="offsetX">The offset on the x-axis relative to the center of the element.</param>
        /// <param name="offsetY">The offset on the y-axis relative to the center of the element.</param>
        /// <param name="millisecondsDuration">The delay in milliseconds.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the mouse hovered over the widget.
        /// </returns>
        public async Task Hover(WidgetDefinition widget, int offsetX, int offsetY, int millisecondsDuration, CancellationToken cancellationToken)
        {
            // All arguments, including offsets, duration and the token, go to the inner driver as
            // they are. No range or null checks are made here.
            using (new Tracer(this.Inner.GetType(), nameof(this.Hover)))
            {
                await this.InnerBrowserAutomationDriver.Hover(widget, offsetX, offsetY, millisecondsDuration, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Moves the mouse cursor to a specific point relative to an HTML element or to the top-left corner of the document.
        /// </summary>
        /// <param name="widget">The widget to move the mouse over.</param>
        /// <param name="offsetX">The offset on the x-axis relative to the center of the element.</param>
        /// <param name="offsetY">The offset on the y-axis relative to the center of the element.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the mouse hovered over the widget.
        /// </returns>
        public async Task MouseMove(WidgetDefinition widget, int offsetX, int offsetY, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.MouseMove)))
            {
                await this.InnerBrowserAutomationDriver.MouseMove(widget, offsetX, offsetY, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Navigates the test browser to the specified <paramref name="url"/>.
        /// </summary>
        /// <param name="url">
        /// The <see cref="Uri"/> to which to navigate the test browser.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the navigation has completed.
        /// </returns>
        public async Task NavigateTo(Uri url, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.NavigateTo)))
            {
                await this.InnerBrowserAutomationDriver.NavigateTo(url, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Pauses the video or the current media tag on the web page.
        /// </summary>
        /// <param name="widget">
        /// The widget to pause.
        /// </param>
        public void Pause(WidgetDefinition widget)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Pause)))
            {
                this.InnerBrowserAutomationDriver.Pause(widget);
            }
        }

        /// <summary>
        /// Performs an action on the currently selected <see cref="DialogResult"/>.
        /// </summary>
        /// <param name="text">The text to enter on a text box.</param>
        public void PerformDialogAction(string text)
        {
            // Both PerformDialogAction overloads log the same name, so the log cannot tell the
            // text form from the DialogResult form.
            using (new Tracer(this.Inner.GetType(), nameof(this.PerformDialogAction)))
            {
                this.InnerBrowserAutomationDriver.PerformDialogAction(text);
            }
        }

        /// <summary>
        /// Performs an action on the currently displayed dialog.
        /// </summary>
        /// <param name="action">
        /// The action to perform.
        /// </param>
        public void PerformDialogAction(DialogResult action)
        {
            // Same trace name as the string overload.
            using (new Tracer(this.Inner.GetType(), nameof(this.PerformDialogAction)))
            {
                this.InnerBrowserAutomationDriver.PerformDialogAction(action);
            }
        }

        /// <summary>
        /// Plays the video or the current media tag on the web page.
        /// </summary>
        /// <param name="widget">
        /// The widget to play.
        /// </param>
        public void Play(WidgetDefinition widget)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Play)))
            {
                this.InnerBrowserAutomationDriver.Play(widget);
            }
        }

        /// <summary>
        /// Reloads the currently loaded web page.
        /// </summary>
        /// <param name="ignoreCache">if set to <c>true</c> ignore cache.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the page has reloaded.
        /// </returns>
        public async Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Reload)))
            {
                await this.InnerBrowserAutomationDriver.Reload(ignoreCache, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clear the browser cookies.
        /// </summary>
        public void ClearCookies()
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.ClearCookies)))
            {
                this.InnerBrowserAutomationDriver.ClearCookies();
            }
        }

        /// <summary>
        /// Returns the contents of the currently loaded web page, encoded as HTML.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> of <see cref="string"/> which returns the source code
        /// of the currently loaded web page encoded as HTML.
        /// </returns>
        public Task<string> GetSource(CancellationToken cancellationToken)
        {
            // The inner task is returned without awaiting.
            using (new Tracer(this.Inner.GetType(), nameof(this.GetSource)))
            {
                return this.InnerBrowserAutomationDriver.GetSource(cancellationToken);
            }
        }

        /// <summary>
        /// Asynchronously find all elements in the view.
        /// </summary>
        /// <param name="value">
        /// The value to use to look up the element, which is dependent on the <paramref name="using"/>.
        /// </param>
        /// <param name="using">
        /// The selector used to query the element.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns an <see cref="IEnumerable{T}"/> containing information
        /// on the found widget.
        /// </returns>
        public async Task<IEnumerable<IWidgetInformation>> Find(string value, string @using, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Find)))
            {
                // The returned sequence is handed back as it is, so any enumeration the caller
                // does later is not part of this trace.
                return await this.InnerBrowserAutomationDriver.Find(value, @using, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines whether the element specified by <paramref name="elementId"/> is displayed.
        /// </summary>
        /// <param name="elementId">
        /// The element to look up.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// <c>true</c> if the element is displayed; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDisplayed)))
            {
                return await this.InnerBrowserAutomationDriver.GetDisplayed(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the value on the element specified by <paramref name="elementId"/>.
        /// </summary>
        /// <param name="elementId">
        /// The element to set the value on.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task SetValue(string elementId, string[] value, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.SetValue)))
            {
                // The value array is forwarded as the same reference. Null or empty arrays are
                // left to the inner driver.
                await this.InnerBrowserAutomationDriver.SetValue(elementId, value, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines whether an element is enabled.
        /// </summary>
        /// <param name="elementId">
        /// The element to check.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// <c>true</c> if the element is enabled; otherwise <c>false</c>.
        /// </returns>
        public async Task<bool> GetEnabled(string elementId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetEnabled)))
            {
                return await this.InnerBrowserAutomationDriver.GetEnabled(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a test element which the driver currently thinks has focus.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="IWidgetInformation"/> which represents the
        /// <see cref="IWidgetInformation"/> with the focus.
        /// </returns>
        public async Task<IWidgetInformation> GetActiveElement(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetActiveElement)))
            {
                return await this.InnerBrowserAutomationDriver.GetActiveElement(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clicks the specified element.
        /// </summary>
        /// <param name="elementId">
        /// The element to click.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task Click(string elementId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Click)))
            {
                await this.InnerBrowserAutomationDriver.Click(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the text of the specified element.
        /// </summary>
        /// <param name="elementId">
        /// The element to look up.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns the text of the element.
        /// </returns>
        public async Task<string> GetText(string elementId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetText)))
            {
                return await this.InnerBrowserAutomationDriver.GetText(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Submits the specified element.
        /// </summary>
        /// <param name="elementId">
        /// The element to submit.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task Submit(string elementId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Submit)))
            {
                await this.InnerBrowserAutomationDriver.Submit(elementId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the device orientation of the browser on the currently loaded Web applications.
        /// </summary>
        /// <param name="alpha">representing the motion of the device around the z axis, expressed in degrees with values ranging from 0 (inclusive) to 360 (exclusive).</param>
        /// <param name="beta">representing the motion of the device around the x axis, expressed in degrees with values ranging from -180 (inclusive) to 180 (exclusive).</param>
        /// <param name="gamma">representing the motion of the device around the y axis, expressed in degrees with values ranging from -90 (inclusive) to 90 (exclusive).</param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task SetDeviceOrientation(double alpha, double beta, double gamma, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.SetDeviceOrientation)))
            {
                // The documented angle ranges are not enforced here. Out-of-range values reach the
                // inner driver unchanged.
                await this.InnerBrowserAutomationDriver.SetDeviceOrientation(alpha, beta, gamma, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clears the device orientation of the browser on the currently loaded Web applications.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task ClearDeviceOrientation(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.ClearDeviceOrientation)))
            {
                await this.InnerBrowserAutomationDriver.ClearDeviceOrientation(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Simulates a flick starting from a point and continuing for a certain distance in a certain direction.
        /// </summary>
        /// <param name="xCoordinate">The x-coordinate of the flick gesture starting point.</param>
        /// <param name="xOffset">The x-offset in pixels to flick by.</param>
        /// <param name="yCoordinate">The y-coordinate of the flick gesture starting point.</param>
        /// <param name="yOffset">The y-offset in pixels to flick by.</param>
        /// <param name="speed">The speed in pixels per second.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task Flick(int xCoordinate, int xOffset, int yCoordinate, int yOffset, int speed, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Flick)))
            {
                await this.InnerBrowserAutomationDriver.Flick(xCoordinate, xOffset, yCoordinate, yOffset, speed, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Releases all resources used by the driver.
        /// </summary>
        public void Dispose()
        {
            // Disposing the wrapper disposes the wrapped driver, so the wrapper owns it. Don't
            // share the inner driver with other users after wrapping.
            using (new Tracer(this.Inner.GetType(), nameof(this.Dispose)))
            {
                this.InnerBrowserAutomationDriver.Dispose();
            }
        }

        /// <summary>
        /// Performs a click operation on the specified point.
        /// </summary>
        /// <param name="x">
        /// The x coordinate to click at.
        /// </param>
        /// <param name="y">
        /// The y coordinate to click at.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task Click(int x, int y, CancellationToken cancellationToken)
        {
            // Logs under the same name as the element-id Click overload.
            using (new Tracer(this.Inner.GetType(), nameof(this.Click)))
            {
                await this.InnerBrowserAutomationDriver.Click(x, y, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
