using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Runtime.Performance;
using Dalrilor.Runtime.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// An automation driver which is responsible for automating an attached device
    /// </summary>
    public interface IAutomationDriver : IPerformanceDataSource
    {
        /// <summary>
        /// Gets the name of the property that is used to store information about
        /// the hashcode of a UI element in its attributes.
        /// </summary>
        string HashCodePropertyName { get; }

        /// <summary>
        /// Gets  the class names of widgets that are WebViews.
        /// </summary>
        IEnumerable<string> WebViewWidgetClassNames { get; }

        /// <summary>
        /// Gets or sets the MobilePlaybackSettings for this automation driver
        /// </summary>
        IMobilePlaybackSettings MobilePlaybackSettings { get; set; }

        /// <summary>
        /// Gets the handles of open windows.
        /// </summary>
        /// <param name="widgetClass">
        /// The name of the WebView widget for which to retrieve windows.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// An array which contains the IDs of the open windows.
        /// </returns>
        Task<IReadOnlyCollection<string>> GetWindowHandles(string widgetClass, CancellationToken cancellationToken);

        /// <summary>
        /// When includeHybrid is true, the widget tree is expected to include web content hosted in
        /// WebViews.
        /// </summary>
        Task<IEnumerable<IWidget>> Spy(bool includeHybrid, CancellationToken cancellationToken);

        /// <summary>
        /// The Direction overloads pick the gesture by direction, while the integer overloads give
        /// explicit offsets and an optional start coordinate.
        /// </summary>
        Task Swipe(WidgetDefinition widget, Direction direction, int delta, CancellationToken cancellationToken);

        Task Swipe(WidgetDefinition widget, Direction direction, int delta, int speed, CancellationToken cancellationToken);

        /// <summary>
        /// speed comes before the offsets here, whereas the Direction overloads put it after delta,
        /// so arguments are easy to transpose.
        /// </summary>
        Task Swipe(WidgetDefinition widget, int speed, int xOffset, int yOffset, CancellationToken cancellationToken);

        Task Swipe(WidgetDefinition widget, int speed, int xCoordinate, int yCoordinate, int xOffset, int yOffset, CancellationToken cancellationToken);

        Task Swipe(WidgetDefinition widget, Direction direction, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the visible area of the app.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        Task<Rectangle> GetViewPort(CancellationToken cancellationToken);

        Task Tap(WidgetDefinition widget, CancellationToken cancellationToken);

        Task DoubleTap(WidgetDefinition widget, CancellationToken cancellationToken);

        Task LongClick(WidgetDefinition widget, CancellationToken cancellationToken);

        /// <summary>
        /// Enters text in the active control.
        /// </summary>
        /// <param name="text">
        /// The text to enter.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        Task Type(string text, CancellationToken cancellationToken);

        Task SendKey(SpecialKey key, CancellationToken cancellationToken);

        Task<bool> Exists(WidgetDefinition widget, CancellationToken cancellationToken);

        /// <summary>
        /// Returns false instead of throwing when the timeout expires, so callers must test the
        /// result.
        /// </summary>
        Task<bool> WaitForExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken);

        Task<bool> WaitForNotExists(WidgetDefinition widget, TimeSpan timeout, CancellationToken cancellationToken);

        Task SetProperty(WidgetDefinition widgetDefinition, string propertyName, object value, CancellationToken cancellationToken);

        /// <summary>
        /// arguments is a params array after the cancellation token, so extra positional arguments
        /// bind to it.
        /// </summary>
        Task<object> PerformOperation(WidgetDefinition widget, string operationName, CancellationToken cancellationToken, params object[] arguments);

        Task<object> GetProperty(WidgetDefinition widgetDefinition, WidgetProperty property, CancellationToken cancellationToken);

        /// <summary>
        /// Returns no value; the requested properties are expected to be loaded into the given
        /// widgets.
        /// </summary>
        Task GetProperties(IWidget widget, WidgetProperty[] properties, CancellationToken cancellationToken);

        Task GetProperties(IWidget[] widgets, WidgetProperty[] properties, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a separate driver scoped to one WebView; the parent driver stays valid.
        /// </summary>
        Task<IAutomationDriver> GetWebAutomationDriver(WidgetDefinition webViewDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Null means no rectangle could be obtained, for example when the widget is not found.
        /// </summary>
        Task<Rectangle?> GetRectangle(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken);

        Task SetOrientation(ScreenOrientation orientation, CancellationToken cancellationToken);

        Task<IEnumerable<IWidgetInformation>> Find(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        Task Back(CancellationToken cancellationToken);

        Task<double> GetMapZoom(CancellationToken cancellationToken);

        Task SetMapZoom(double zoomLevel, CancellationToken cancellationToken);

        Task SetMapCenter(GeoLocation center, CancellationToken cancellationToken);

        Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken);

        Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken);

        Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken);

        Task<IWidget> GetWidget(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        Task DismissKeyboard(CancellationToken cancellationToken);

        Task ClearText(WidgetDefinition widgetDefinition, CancellationToken cancellationToken);

        Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, CancellationToken cancellationToken);

        Task ScrollTo(Rectangle viewPort, WidgetDefinition widgetDefinition, WidgetDefinition toWidgetDefinition, Direction direction, int timeout, CancellationToken cancellationToken);

        Task<object> Execute(string script, System.Collections.ObjectModel.Collection<object> args, CancellationToken cancellationToken);
    }
}
