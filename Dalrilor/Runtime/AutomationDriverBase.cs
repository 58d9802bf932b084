using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Runtime.Performance;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// An abstract base class that exposes basic <see cref="IAutomationDriver"/>
    /// capabilities.
    /// </summary>
    public abstract class AutomationDriverBase : IAutomationDriver, IPerformanceDataSource
    {
        /// <summary>
        /// Gets the default speed of a swipe gesture performed through the <see cref="AutomationDriverBase.Swipe(WidgetDefinition, Direction, CancellationToken)"/>
        /// and <see cref="AutomationDriverBase.Swipe(WidgetDefinition, Direction, int, CancellationToken)"/> methods.
        /// </summary>
        public const int DefaultSwipeSpeed = 100;

        /// <summary>
        /// Defines the name of the native window.
        /// </summary>
        protected const string NativeWindowName = "native";

        /// <summary>
        /// The fraction of a container's height which is scrolled in a single step.
        /// </summary>
        private const double ScrollStep = 0.8;

        /// <summary>
        /// Gets or sets the settings used to specify how widgets should be located on the device.
        /// </summary>
        public IMobilePlaybackSettings MobilePlaybackSettings
        {
            get; set;
        }

        /// <summary>
        /// Gets the name of the property used to determine if two widgets refer to the same item.
        /// </summary>
        public abstract string HashCodePropertyName { get; }

        /// <summary>
        /// Gets the names of widget classes that represent web view widgets, such
        /// as Google Maps.
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<string> WebViewWidgetClassNames { get; }

        /// <summary>
        /// Gets an <see cref="IAutomationDriver"/> that represents the current view of a given web
        /// view component.
        /// </summary>
        /// <param name="webViewDefinition">
        /// A widget definition for a web view (such as Google Maps) whose
        /// content should be retrieved.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// An <see cref="IAutomationDriver"/> which automates the content of the web view.
        /// </returns>
        public abstract Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Gets information about a widget on the screen.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that specifies which widget to look for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the current Google Maps zoom level.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> that returns a <see cref="Double"/> that represents the map zoom.
        /// </returns>
        public abstract Task<double> GetMapZoom(CancellationToken cancellationToken);

        /// <summary>
        /// Sets the current Google Maps zoom level.
        /// </summary>
        /// <param name="zoomLevel">
        /// A <see cref="Double"/> that represents the target zoom level.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public abstract Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken);

        /// <summary>
        /// Sets the center of the map.
        /// </summary>
        /// <param name="center">
        /// A <see cref="GeoLocation"/> that defines the new center of the map.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public abstract Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the center of the map.
        /// </summary>
        /// <returns>
        /// The current center of the map.
        /// </returns>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the markers which are shown on the map.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// The markers on the map.
        /// </returns>
        public abstract Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the bounds of the area shown on the map.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// The bounds of the map.
        /// </returns>
        public abstract Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken);

        /// <summary>
        /// Performs a named operation on a widget.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget on which to perform the operation.
        /// </param>
        /// <param name="operationName">
        /// The name of the operation to perform.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <param name="arguments">
        /// The arguments to pass to the operation.
        /// </param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public abstract Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments);

        /// <summary>
        /// Enumerates the child widgets for the current top widget.
        /// </summary>
        /// <param name="includeHybrid">
        /// true to include all widgets on hybrid views; otherwise, false to only include XAML objects.
        /// This argument is ignored when called on native views.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IWidget>> Spy(bool includeHybrid, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Find the list of widgets matching the specified criteria on the current device.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that specifies which widget to look for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A list of widgets that match the specified widget definition.
        /// </returns>
        public abstract System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Taps a widget on the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that specifies which widget to tap.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract System.Threading.Tasks.Task Tap(WidgetDefinition widget, CancellationToken cancellationToken);

        /// <summary>
        /// Double taps a widget on the screen.
        /// </summary>
        /// <param name="widget">
        /// The widget definition of the widget to double tap.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract System.Threading.Tasks.Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken);

        /// <summary>
        /// Long click on a widget on the screen.
        /// </summary>
        /// <param name="widget">
        /// The widget definition of the widget to long click.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken);

        /// <summary>
        /// Press a soft key on the device.
        /// </summary>
        /// <param name="key">
        /// The key to press.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A task that can be awaited.
        /// </returns>
        public abstract Task SendKey(SpecialKey key, CancellationToken cancellationToken);

        /// <summary>
        /// Type the specified text on the device.
        /// </summary>
        /// <param name="text">
        /// The text to enter.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A task that can be awaited.
        /// </returns>
        public abstract Task Type(string text, CancellationToken cancellationToken);

        /// <summary>
        /// Return the bounds of the current App in pixel.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Rectangle"/> which represents the bounds of the current app.
        /// </returns>
        public abstract Task<Rectangle> GetViewPort(CancellationToken cancellationToken);

        /// <summary>
        /// Sets the value of a property on a widget.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that defines the widget whose property
        /// should be set.
        /// </param>
        /// <param name="propertyName">
        /// The name of the property to set.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public abstract Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the value of a property on a widget.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that defines the widget whose property
        /// should be retrieved.
        /// </param>
        /// <param name="property">
        /// The property to retrieve.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> containing the value of the widget
        /// property.
        /// </returns>
        public abstract Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the value of the properties of a <see cref="IWidget"/>.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="IWidget"/> whose properties should be retrieved.
        /// </param>
        /// <param name="properties">
        /// An array containing the names of the properties to retrieve.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns once the properties have been loaded.
        /// </returns>
        public abstract Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the value of the properties of a number of <see cref="IWidget"/>.
        /// </summary>
        /// <param name="widgets">
        /// An array containing the <see cref="IWidget"/> whose properties should be retrieved.
        /// </param>
        /// <param name="properties">
        /// An array containing the names of the properties to retrieve.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns once the properties have been loaded.
        /// </returns>
        public abstract Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a <see cref="Rectangle"/> that represents the bounds of a given widget on the screen.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that defines the widget for which to obtain the bounds.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A - possibly null - <see cref="Rectangle"/> object that represents the screen
        /// coordinates of the widget. If no widget matches <paramref name="widgetDefinition"/>,
        /// the method returns <value>null</value>.
        /// </returns>
        public abstract Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the orientation of the display (device screen).
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        public abstract Task<Common.Android.ScreenOrientation> GetOrientation(CancellationToken cancellationToken);

        /// <summary>
        /// Sets the orientation of the display (device screen).
        /// </summary>
        /// <param name="orientation">
        /// The orientation of the display.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public abstract Task SetOrientation(Common.Android.ScreenOrientation orientation, CancellationToken cancellationToken);

        /// <summary>
        /// Presses the device back button.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public abstract Task Back(CancellationToken cancellationToken);

        /// <summary>
        /// Swipes on a given widget, starting at a given point.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to swipe on.
        /// </param>
        /// <param name="speed">
        /// The speed of the swipe in milliseconds.
        /// </param>
        /// <param name="xCoordinate">
        /// The horizontal coordinate of the start point of the swipe.
        /// </param>
        /// <param name="yCoordinate">
        /// The vertical coordinate of the start point of the swipe.
        /// </param>
        /// <param name="xOffset">
        /// The horizontal distance, in pixels, of the swipe.
        /// </param>
        /// <param name="yOffset">
        /// The vertical distance, in pixels, of the swipe.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public abstract Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken);

        /// <summary>
        /// Calculates the start and end point of a swipe gesture which scrolls an element
        /// towards the visible area of a container.
        /// </summary>
        /// <param name="container">
        /// The bounds of the container which is scrolled.
        /// </param>
        /// <param name="element">
        /// The bounds of the element to scroll into view.
        /// </param>
        /// <returns>
        /// The start and end point of the swipe gesture, or <see langword="null"/> if
        /// no scrolling is required.
        /// </returns>
        public static Tuple<Point, Point> GetScrollStep(Rectangle container, Rectangle element)
        {
            // The swipe runs vertically through the horizontal middle of the container. The sign
            // of y picks the direction: an element below the container's bottom edge gives a
            // negative y and an upward swipe (direction -1), and an element above the top edge
            // gives a downward swipe (direction 1).
            int y;
            int direction;

            // The bottom check comes first, so an element taller than the container, overflowing
            // both edges, is always scrolled upward.
            if (container.Bottom < element.Bottom)
            {
                y = container.Bottom - element.Bottom;
                direction = -1;
            }
            else if (container.Top > element.Top)
            {
                y = container.Top - element.Top;
                direction = 1;
            }
            else
            {
                // An element already fully inside the container's vertical span needs no
                // scrolling. Callers must handle this null result.
                return null;
            }

            // Example: a container 1000 high gives a desired step of 800. An element 300 pixels
            // below the bottom gives a step of 300. An element 2000 below is capped at 800, so it
            // is reached over several calls.
            int maxStep = container.Height;
            int desideredStep = (int)(maxStep * ScrollStep);
            int step = Math.Min(Math.Abs(y), desideredStep);

            // Start by placing the point and ending already outside of the container
            // Then move it so that it is within the container center
            int startY = direction < 0 ? container.Height : 0;
            // This centres the swipe so it covers the middle of the container. For a height of
            // 1000, a step of 300 and direction -1, startY is 1000 - 350 = 650 and endY is 350.
            // The Y values are relative to the container's top, as the coordinate Swipe takes them.
            startY += direction * ((maxStep - step) / 2);

            int endY = startY + direction * step;

            // X is relative to the container as well: half its width.
            Point start = new Point(container.Width / 2, startY);
            Point end = new Point(container.Width / 2, endY);

            return new Tuple<Point, Point>(start, end);
        }

        /// <summary>
        /// Waits for a given widget to appear on the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to wait for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public async Task<bool> Wait(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // This uses the playback settings' timeout and delay, so MobilePlaybackSettings must
            // be set before calling. A null value throws NullReferenceException rather than
            // ArgumentNullException.
            return await this.Wait(widget, this.MobilePlaybackSettings.SearchTimeout, this.MobilePlaybackSettings.DelayBetweenActions, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits for a given widget to appear on the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to wait for.
        /// </param>
        /// <param name="timeout">
        /// Specifies how long to wait for the widget to appear before we time out.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public Task<bool> WaitForExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // This polls every 200 ms. It returns true only if the widget was seen before the
            // timeout expired.
            return this.Wait(widget, timeout, TimeSpan.FromMilliseconds(200), true, cancellationToken);
        }

        /// <summary>
        /// Waits for a given widget to disappear from the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to wait for.
        /// </param>
        /// <param name="timeout">
        /// Specifies how long to wait for the widget to disappear before we time out.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public async Task<bool> WaitForNotExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // Init the delay between actions to wait for widget to disappear from the screen
            await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);

            // The result is the last observed existence value. True here means the widget was
            // still present when the timeout ran out, so callers must invert it to get success.
            return await this.Wait(widget, timeout, TimeSpan.FromMilliseconds(200), false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines if a given widget exists on the device.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to check for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task<bool> Exists(WidgetDefinition widget, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            // A widget exists exactly when GetRectangle returns bounds. Implementations of
            // GetRectangle decide whether invisible widgets count.
            Rectangle? bounds = await this.GetRectangle(widget, cancellationToken).ConfigureAwait(false);
            return bounds != null;
        }

        /// <summary>
        /// Swipes on a given widget.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to swipe on.
        /// </param>
        /// <param name="speed">
        /// The speed of the swipe in milliseconds. Note that Android has a minimum
        /// duration of 100 ms for a swipe.
        /// </param>
        /// <param name="xOffset">
        /// A horizontal offset, in pixels. The end point of the swipe gesture is the specified
        /// widget's location, plus this offset.
        /// </param>
        /// <param name="yOffset">
        /// A vertical offset, in pixels. The end point of the swipe gesture is the specified
        /// widget's location, plus this offset.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task Swipe(WidgetDefinition widget, int speed, int xOffset, int yOffset, CancellationToken cancellationToken)
        {
            // This method does not check widget for null itself; the check is left to
            // GetRectangle.
            Rectangle? bounds = await this.GetRectangle(widget, cancellationToken).ConfigureAwait(false);

            if (bounds != null)
            {
                // The start point is half the width and half the height, with no bounds.X or Y
                // offset. It is passed to the coordinate overload of Swipe, whose implementations
                // take it relative to the widget.
                int xCoordinate = bounds.Value.Width / 2;
                int yCoordinate = bounds.Value.Height / 2;

                await this.Swipe(widget, speed, xCoordinate, yCoordinate, xOffset, yOffset, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                throw new WidgetNotFoundException(widget);
            }
        }

        /// <summary>
        /// Gets the window handles for each of the widgets identified by the specified
        /// widget class.
        /// </summary>
        /// <param name="widgetClass">
        /// The class of the widget for which to get the window handles. This class
        /// must be included in <see cref="WebViewWidgetClassNames"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which allows the operation to be cancelled.
        /// </param>
        public virtual async Task<IReadOnlyCollection<string>> GetWindowHandles(string widgetClass, CancellationToken cancellationToken)
        {
            if (widgetClass == null)
            {
                throw new ArgumentNullException(nameof(widgetClass));
            }

            // The class name is matched exactly as it appears in WebViewWidgetClassNames. An
            // unlisted class throws ArgumentOutOfRangeException instead of returning an empty
            // list.
            if (!this.WebViewWidgetClassNames.Contains(widgetClass))
            {
                throw new ArgumentOutOfRangeException(nameof(widgetClass));
            }

            var windowNames = new System.Collections.Generic.List<string>();

            System.Collections.Generic.IEnumerable<IWidgetInformation> widgets = await this.Find(new WidgetDefinition(widgetClass), cancellationToken).ConfigureAwait(false);
            // Handles are built from the text after the last dot plus a zero-based index. For
            // example, "a.b.MapView" with two matches gives MapView_0 and MapView_1. They depend
            // only on match order, so they change if the order of widgets on screen changes.
            string simpleClassName = widgetClass.Split('.').Last();

            // Count() is evaluated on every iteration, so a lazily produced sequence from Find may
            // be enumerated repeatedly.
            for (int i = 0; i < widgets.Count(); i++)
            {
                windowNames.Add(string.Format("{0}_{1}", simpleClassName, i));
            }

            return new ReadOnlyCollection<string>(windowNames);
        }

        /// <summary>
        /// Swipes the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition" /> that defines the widget to swipe on.
        /// </param>
        /// <param name="direction">
        /// <see cref="Direction"/> - Up, Down, Left or Right.
        /// </param>
        /// <param name="delta">
        /// Represents the number of pixel to move from the central point on the widget.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task Swipe(WidgetDefinition widget, Direction direction, int delta, CancellationToken cancellationToken)
        {
            // This always uses DefaultSwipeSpeed (100). Use the overload that takes speed to
            // change it.
            Point offset = this.GetOffset(direction, delta);
            await this.Swipe(widget, AutomationDriverBase.DefaultSwipeSpeed, offset.X, offset.Y, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Swipes the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition" /> that defines the widget to swipe on.
        /// </param>
        /// <param name="direction">
        /// <see cref="Direction"/> - Up, Down, Left or Right.
        /// </param>
        /// <param name="delta">
        /// Represents the number of pixel to move from the central point on the widget.
        /// </param>
        /// <param name="speed">
        /// Specifies the speed of the swipe gesture.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task Swipe(WidgetDefinition widget, Direction direction, int delta, int speed, CancellationToken cancellationToken)
        {
            Point offset = this.GetOffset(direction, delta);
            await this.Swipe(widget, speed, offset.X, offset.Y, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Swipes the screen in a given direction.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition" /> that defines the widget to swipe on.
        /// </param>
        /// <param name="direction">
        /// A <see cref="Direction"/> value that specifies the direction in which
        /// to swipe.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task Swipe(WidgetDefinition widget, Direction direction, CancellationToken cancellationToken)
        {
            Rectangle? bounds = await this.GetRectangle(widget, cancellationToken).ConfigureAwait(false);

            if (bounds != null)
            {
                // The start point is the widget's centre, relative to the widget, as in the
                // offset-based Swipe overload.
                int xCoordinate = bounds.Value.Width / 2;
                int yCoordinate = bounds.Value.Height / 2;

                int xOffset = 0;
                int yOffset = 0;

                switch (direction)
                {
                    case Direction.Up:
                        // The offset is the widget's full height or width, so from the centre the
                        // gesture ends half a widget past the opposite edge.
                        yOffset = -bounds.Value.Height;
                        break;

                    case Direction.Down:
                        yOffset = bounds.Value.Height;
                        break;

                    case Direction.Left:
                        xOffset = -bounds.Value.Width;
                        break;

                    case Direction.Right:
                        xOffset = bounds.Value.Width;
                        break;

                    default:
                        // Direction values other than the four handled here throw before any
                        // device interaction takes place.
                        throw new InvalidOperationException("Unknown direction.");
                }

                await this.Swipe(widget, AutomationDriverBase.DefaultSwipeSpeed, xCoordinate, yCoordinate, xOffset, yOffset, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                throw new WidgetNotFoundException(widget);
            }
        }

        /// <summary>
        /// Dismisses the on screen keyboard if one is present.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual Task DismissKeyboard(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the text of a text box.
        /// </summary>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition"/> that defines the widget to clear the text of.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual Task ClearText(WidgetDefinition widgetDefinition, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the performance metrics.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual Task<System.Collections.Generic.IList<PerformanceMetric>> GetPerformanceData(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scrolls until a desired widget is visible on screen.
        /// </summary>
        /// <param name="viewPort">
        /// The viewport which you need to consider. This is usually the resolution of your device.
        /// </param>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition" /> that defines the widget to perform the scrolling.
        /// </param>
        /// <param name="toWidgetDefinition">
        /// A <see cref="WidgetDefinition" /> that defines the widget to scroll to.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, CancellationToken cancellationToken)
        {
            // widgetDefinition is not null-checked here. A null value reaches GetRectangle.
            if (toWidgetDefinition == null)
            {
                throw new ArgumentNullException(nameof(toWidgetDefinition));
            }

            // We must ignore visibility on the widget above to avoid an infinite scrolling
            // in the event that the widget is never visible.
            toWidgetDefinition.IgnoreVisibility = true;

            Rectangle? widgetBounds = await this.GetRectangle(toWidgetDefinition, cancellationToken).ConfigureAwait(false);
            Rectangle? bounds = await this.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);

            // The loop ends when either widget cannot be found, when the target's bounds overlap
            // the container, or on cancellation. It does not throw on cancellation, and it has no
            // timeout.
            while (bounds != null && widgetBounds != null && !bounds.Value.IntersectsWith(widgetBounds.Value) && !cancellationToken.IsCancellationRequested)
            {
                // The container is clipped to the viewport so swipe points stay on screen. If they
                // do not overlap, the result is an empty rectangle.
                bounds = Rectangle.Intersect(bounds.Value, viewPort);
                // GetScrollStep returns null only when the target lies vertically inside the
                // container. The loop condition excludes that case only when the rectangles also
                // overlap horizontally. A target beside the container makes step null here, and
                // the loop then ends.
                Tuple<Point, Point> step = AutomationDriverBase.GetScrollStep(bounds.Value, widgetBounds.Value);
                if (step == null)
                {
                    break;
                }

                int xCoordinate = step.Item1.X;
                int yCoordinate = step.Item1.Y;
                // Only the vertical difference is used. The relative start Y from GetScrollStep is
                // passed as the start coordinate.
                int dy = step.Item2.Y - step.Item1.Y;

                // This uses a fixed speed of 20, below the 100 ms minimum mentioned for Android
                // swipes.
                await this.Swipe(widgetDefinition, 20, xCoordinate, yCoordinate, 0, dy, cancellationToken).ConfigureAwait(false);

                // Both rectangles are fetched again after each swipe, because scrolling moves both
                // the target and possibly the container.
                widgetBounds = await this.GetRectangle(toWidgetDefinition, cancellationToken).ConfigureAwait(false);
                bounds = await this.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Executes javascript within a web view
        /// </summary>
        /// <param name="script">
        /// The script to execute.
        /// </param>
        /// <param name="args">
        /// The arguments to the script
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// The result of the executed script
        /// </returns>
        public virtual Task<object> Execute(string script, Collection<object> args, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scrolls until a desired element is visible on screen.
        /// </summary>
        /// <param name="viewPort">
        /// The viewport which you need to consider. This is usually the resolution of your device.
        /// </param>
        /// <param name="widgetDefinition">
        /// A <see cref="WidgetDefinition" /> that defines the widget/list to perform the scrolling.
        /// </param>
        /// <param name="toWidgetDefinition">
        /// A <see cref="WidgetDefinition" /> that defines the widget to scroll to.
        /// </param>
        /// <param name="direction">
        /// <see cref="Direction"/> Only <see cref="Direction.Up"/> and <see cref="Direction.Down"/> are supported.
        /// </param>
        /// <param name="timeout">
        /// Specifies the timeout value in milliseconds.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        public virtual async Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, Direction direction, int timeout, CancellationToken cancellationToken)
        {
            Rectangle? element = await this.GetRectangle(toWidgetDefinition, cancellationToken).ConfigureAwait(false);
            Rectangle? bounds = await this.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // The loop continues only while the target is not found at all. Once it is found, the
            // call below aligns it precisely.
            while (bounds != null && element == null && !cancellationToken.IsCancellationRequested && (stopWatch.ElapsedMilliseconds < timeout))
            {
                bounds = Rectangle.Intersect(bounds.Value, viewPort);

                int xCoordinate = bounds.Value.Width / 2;
                // Each swipe covers 80% of the clipped container's height, centred in it. For a
                // height of 1000, delta is 800 and the swipe starts 100 from the edge.
                int delta = (int)(bounds.Value.Height * ScrollStep);

                if (direction == Direction.Up)
                {
                    // Up starts near the top and moves down by delta, which reveals content above.
                    int yCoordinate = (bounds.Value.Height - delta) / 2;
                    await this.Swipe(widgetDefinition, 20, xCoordinate, yCoordinate, 0, delta, cancellationToken).ConfigureAwait(false);
                }
                else if (direction == Direction.Down)
                {
                    // Y is measured relative to the container's top, as in the Up branch. Any other
                    // direction performs no swipe, and the loop then only re-queries until the timeout.
                    int yCoordinate = bounds.Value.Height - ((bounds.Value.Height - delta) / 2);
                    await this.Swipe(widgetDefinition, 20, xCoordinate, yCoordinate, 0, -delta, cancellationToken).ConfigureAwait(false);
                }

                element = await this.GetRectangle(toWidgetDefinition, cancellationToken).ConfigureAwait(false);
                bounds = await this.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }

            // This always runs, even after a timeout or when the target was never found. In those
            // cases GetRectangle returns null and the call ends immediately without an error.
            await this.ScrollTo(viewPort, widgetDefinition, toWidgetDefinition, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Find the offset of the point to tap or swipe to, based on the given direction and delta.
        /// </summary>
        /// <param name="direction">The direction of the offset.</param>
        /// <param name="delta">The number of pixels to move away from the center of the widget.</param>
        protected Point GetOffset(Direction direction, int delta)
        {
            // For example, Left with a delta of 50 gives (-50, 0). Screen Y grows downward, so Up
            // is negative.
            Point offset = new Point(0, 0);
            switch (direction)
            {
                case Direction.Up:
                    offset.Y = -delta;
                    break;

                case Direction.Down:
                    offset.Y = delta;
                    break;

                case Direction.Left:
                    offset.X = -delta;
                    break;

                case Direction.Right:
                    offset.X = delta;
                    break;

                default:
                    throw new InvalidOperationException("Unknown direction.");
            }

            return offset;
        }

        /// <summary>
        /// Waits for a given widget to appear on the screen.
        /// </summary>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget to wait for.
        /// </param>
        /// <param name="timeOut">
        /// Specifies how long to wait for the widget to appear before we time out.
        /// </param>
        /// <param name="step">
        /// Specifies the amount of time to wait between subsequent attempts to query the
        /// device for the widget.
        /// </param>
        /// <param name="shouldExist">
        /// true if the widget should exist on the screen; otherwise
        /// false.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous execution of
        /// the automation driver.
        /// </returns>
        private async Task<bool> Wait(WidgetDefinition widget, TimeSpan timeOut, TimeSpan step, bool shouldExist, CancellationToken cancellationToken)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            bool exists = false;
            // Even a zero or negative timeout returns false without checking once. The loop checks
            // the elapsed time before each poll, so the total wait can exceed timeOut by up to one
            // step plus one query.
            while (watch.Elapsed < timeOut)
            {
                exists = await this.Exists(widget, cancellationToken).ConfigureAwait(false);

                if (exists == shouldExist)
                {
                    break;
                }

                // Only this delay observes cancellation and throws TaskCanceledException. The
                // other callers of Exists do not.
                await Task.Delay(step, cancellationToken).ConfigureAwait(false);
            }

            return exists;
        }
    }
}
