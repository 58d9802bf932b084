/*
 * Wraps another IAutomationDriver and runs each asynchronous driver call inside a Tracer named
 * after the inner driver's runtime type and the method name. It forwards all arguments unchanged
 * and returns the inner result. Because each await sits inside the using block, the Tracer is
 * disposed only after the inner task finishes or throws, so it spans the whole operation.
 * Properties pass straight through with no Tracer. Overloads share one name, so Swipe, ScrollTo
 * and GetProperties variants are not told apart.
 */
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.Logging;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Performance;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The debugger steps through these forwarding bodies instead of stopping in them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    public class TracedAutomationDriver : IAutomationDriver, IPerformanceDataSource
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards. It is internal, so other code in
        /// the assembly can reach the undecorated driver.
        /// </summary>
        internal IAutomationDriver Inner { get; private set; }

        /// <summary>
        /// Rejecting null here lets every forwarding method dereference Inner without its own
        /// check.
        /// </summary>
        public TracedAutomationDriver(IAutomationDriver inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            this.Inner = inner;
        }

        /// <summary>
        /// Both accessors act on the inner driver, so the wrapper keeps no settings of its own and
        /// a value set here is the one the inner driver uses.
        /// </summary>
        public IMobilePlaybackSettings MobilePlaybackSettings
        {
            get
            {
                return this.Inner.MobilePlaybackSettings;
            }

            set
            {
                this.Inner.MobilePlaybackSettings = value;
            }
        }

        /// <summary>
        /// Read-only pass-throughs evaluated on each access, with no Tracer around them.
        /// </summary>
        public string HashCodePropertyName => this.Inner.HashCodePropertyName;

        public IEnumerable<string> WebViewWidgetClassNames => this.Inner.WebViewWidgetClassNames;

        public async Task<bool> Exists(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            // Inner.GetType() gives the concrete runtime type rather than IAutomationDriver, so
            // the trace names the real implementation.
            using (new Tracer(this.Inner.GetType(), "Exists"))
            {
                // ConfigureAwait(false) lets the continuation, including disposal of the Tracer,
                // run without returning to the caller's synchronization context.
                return await this.Inner.Exists(widget, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IReadOnlyCollection<string>> GetWindowHandles(string widgetClass, CancellationToken cancellationToken)
        {
            // Exceptions from the inner call propagate unchanged, and the using still disposes the
            // Tracer on the way out.
            using (new Tracer(this.Inner.GetType(), "GetWindowHandles"))
            {
                return await this.Inner.GetWindowHandles(widgetClass, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The array form hands the whole widgets array to one inner call rather than looping here,
        /// and it traces under the same name as the single-widget overload.
        /// </summary>
        public async Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetProperties"))
            {
                await this.Inner.GetProperties(widgets, properties, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetProperties"))
            {
                await this.Inner.GetProperties(widget, properties, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken)
        {
            // The result is awaited and returned as is, neither cached nor transformed, so a null
            // from the inner driver comes back as null.
            using (new Tracer(this.Inner.GetType(), "GetProperty"))
            {
                return await this.Inner.GetProperty(widgetDefinition, property, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetRectangle"))
            {
                return await this.Inner.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            // The returned web driver is the inner driver's object, not wrapped in another
            // TracedAutomationDriver, so calls made on it get no Tracer from this class.
            using (new Tracer(this.Inner.GetType(), "GetWebAutomationDriver"))
            {
                return await this.Inner.GetWebAutomationDriver(webViewDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetOrientation"))
            {
                return await this.Inner.GetOrientation(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Rectangle> GetViewPort(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetViewPort"))
            {
                return await this.Inner.GetViewPort(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SetOrientation(ScreenOrientation orientation, CancellationToken cancellationToken)
        {
            // Methods without a result are awaited too, rather than returning the inner task
            // directly, so the Tracer stays open until the operation completes.
            using (new Tracer(this.Inner.GetType(), "SetOrientation"))
            {
                await this.Inner.SetOrientation(orientation, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "SetProperty"))
            {
                await this.Inner.SetProperty(widgetDefinition, propertyName, value, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments)
        {
            // The params array is passed on as the same array, so the inner driver sees the
            // caller's arguments exactly, including an empty array when none are given.
            using (new Tracer(this.Inner.GetType(), "PerformOperation"))
            {
                return await this.Inner.PerformOperation(widget, operationName, cancellationToken, arguments).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<IWidget>> Spy(bool includeHybrid, CancellationToken cancellationToken)
        {
            // The includeHybrid flag is forwarded unchanged, and the returned widgets are not
            // filtered here.
            using (new Tracer(this.Inner.GetType(), "Spy"))
            {
                return await this.Inner.Spy(includeHybrid, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Tap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            // The cancellation token is only passed through. If the inner task is cancelled,
            // OperationCanceledException reaches the caller after the Tracer is disposed.
            using (new Tracer(this.Inner.GetType(), "Tap"))
            {
                await this.Inner.Tap(widget, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "DoubleTap"))
            {
                await this.Inner.DoubleTap(widget, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "LongClick"))
            {
                await this.Inner.LongClick(widget, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Back(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "Back"))
            {
                await this.Inner.Back(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Type(string text, CancellationToken cancellationToken)
        {
            // The text, null included, is forwarded without validation.
            using (new Tracer(this.Inner.GetType(), "Type"))
            {
                await this.Inner.Type(text, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<bool> WaitForExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The timeout is handled entirely by the inner driver, so the Tracer stays open for as
            // long as the inner wait runs, whether it returns true or false.
            using (new Tracer(this.Inner.GetType(), "WaitForExists"))
            {
                return await this.Inner.WaitForExists(widget, timeout, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "Find"))
            {
                return await this.Inner.Find(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<bool> WaitForNotExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "WaitForNotExists"))
            {
                return await this.Inner.WaitForNotExists(widget, timeout, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Swipe(WidgetDefinition widget, Direction direction, int delta, CancellationToken cancellationToken)
        {
            // Each Swipe overload forwards to the inner overload with the same parameter list, so
            // the caller's argument types alone decide which variant runs.
            using (new Tracer(this.Inner.GetType(), "Swipe"))
            {
                await this.Inner.Swipe(widget, direction, delta, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Swipe(WidgetDefinition widget, int speed, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "Swipe"))
            {
                await this.Inner.Swipe(widget, speed, xOffset, yOffset, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Swipe(WidgetDefinition widget, Direction direction, int delta, int speed, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "Swipe"))
            {
                await this.Inner.Swipe(widget, direction, delta, speed, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            // Coordinates, offsets and speed go through without range checks.
            using (new Tracer(this.Inner.GetType(), "Swipe"))
            {
                await this.Inner.Swipe(widget, speed, xCoordinate, yCoordinate, xOffset, yOffset, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task Swipe(WidgetDefinition widget, Direction direction, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "Swipe"))
            {
                await this.Inner.Swipe(widget, direction, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SendKey(SpecialKey key, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "SendKey"))
            {
                await this.Inner.SendKey(key, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetWidget"))
            {
                return await this.Inner.GetWidget(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task DismissKeyboard(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "DismissKeyboard"))
            {
                await this.Inner.DismissKeyboard(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task ClearText(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "ClearText"))
            {
                await this.Inner.ClearText(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "ScrollTo"))
            {
                await this.Inner.ScrollTo(viewPort, widgetDefinition, toWidgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, Direction direction, int timeout, CancellationToken cancellationToken)
        {
            // This timeout is an int, not a TimeSpan, and is forwarded unconverted, so its unit is
            // whatever the inner driver expects.
            using (new Tracer(this.Inner.GetType(), "ScrollTo"))
            {
                await this.Inner.ScrollTo(viewPort, widgetDefinition, toWidgetDefinition, direction, timeout, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<double> GetMapZoom(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetMapZoom"))
            {
                return await this.Inner.GetMapZoom(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken)
        {
            // The zoom level is forwarded without validation, like the map center below.
            using (new Tracer(this.Inner.GetType(), "SetMapZoom"))
            {
                await this.Inner.SetMapZoom(zoomLevel, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "SetMapCenter"))
            {
                await this.Inner.SetMapCenter(center, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetMapCenter"))
            {
                return await this.Inner.GetMapCenter(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetMapMarkers"))
            {
                return await this.Inner.GetMapMarkers(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), "GetMapBounds"))
            {
                return await this.Inner.GetMapBounds(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IList<PerformanceMetric>> GetPerformanceData(CancellationToken cancellationToken)
        {
            // Meets IPerformanceDataSource by delegating to the inner driver. The list returned is
            // the inner driver's own object, not a copy.
            using (new Tracer(this.Inner.GetType(), "GetPerformanceData"))
            {
                return await this.Inner.GetPerformanceData(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<object> Execute(string script, Collection<object> args, CancellationToken cancellationToken)
        {
            // The script and args collection are forwarded by reference, so any change the inner
            // driver makes to args is visible to the caller.
            using (new Tracer(this.Inner.GetType(), "Execute"))
            {
                return await this.Inner.Execute(script, args, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
