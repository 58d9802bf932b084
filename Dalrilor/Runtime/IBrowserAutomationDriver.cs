using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents an app test automation driver for which the app is a browser.
    /// </summary>
    public interface IBrowserAutomationDriver : IAutomationDriver, IDisposable
    {
        /// <summary>
        /// Gets the browser's current URL.
        /// </summary>
        Uri Url { get; }

        /// <summary>
        /// Navigate to the specified URL.
        /// </summary>
        /// <param name="url">The URL to navigate to. This can be a remote URL or a local file.</param>
        /// <param name="cancellationToken">A cancellation token which can be used to monitor for cancellation requests.</param>
        /// <exception cref="TimeoutException">
        /// A timeout occurred while waiting for the navigation to complete.
        /// </exception>
        Task NavigateTo(Uri url, CancellationToken cancellationToken);

        /// <summary>
        /// Go forwards in the browser history (equivalent to pressing the forward button).
        /// </summary>
        void Forward();

        /// <summary>
        /// Refresh the current page or load the current URL (if the browser has
        /// directly received a bad request due to a recent restart).
        /// </summary>
        /// <param name="ignoreCache">A value indicating whether or not to refresh the page from the server.</param>
        /// <param name="cancellationToken">A cancellation token which can be used to monitor for cancellation requests.</param>
        Task Reload(bool ignoreCache, CancellationToken cancellationToken);

        /// <summary>
        /// Provide a simple dialog action of either "accept" or "dismiss" to handle alerts that are currently open.
        /// </summary>
        /// <param name="action">The button you wish to press.</param>
        void PerformDialogAction(DialogResult action);

        /// <summary>
        /// Provide a text string to inject into an open Prompt dialog window, then accept the prompt.
        /// </summary>
        /// <param name="text">The text you wish to inject into the dialog window's textbox.</param>
        void PerformDialogAction(string text);

        /// <summary>
        /// Close the WebDriverAgent.
        /// </summary>
        Task Close();

        /// <summary>
        /// The root of the page's widget tree, usable as a starting point for searches.
        /// </summary>
        Task<IWidget> GetRootWidget();

        void Pause(WidgetDefinition widget);

        void Play(WidgetDefinition widget);

        void ClearCookies();

        /// <summary>
        /// The argument order is x, x offset, y, y offset, which differs from the Swipe overloads
        /// that group both coordinates before both offsets.
        /// </summary>
        Task Flick(int xCoordinate, int xOffset, int yCoordinate, int yOffset, int speed, CancellationToken cancellationToken);

        Task Hover(WidgetDefinition widget, int offsetX, int offsetY, int millisecondsDuration, CancellationToken cancellationToken);

        Task MouseMove(WidgetDefinition widget, int offsetX, int offsetY, CancellationToken cancellationToken);

        Task<string> GetSource(CancellationToken cancellationToken);

        Task<IEnumerable<IWidgetInformation>> Find(string value, string @using, CancellationToken cancellationToken);

        Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken);

        /// <summary>
        /// value is an array of strings sent as separate pieces of text, not a single string.
        /// </summary>
        Task SetValue(string elementId, string[] value, CancellationToken cancellationToken);

        Task<bool> GetEnabled(string elementId, CancellationToken cancellationToken);

        Task<IWidgetInformation> GetActiveElement(CancellationToken cancellationToken);

        Task Click(string elementId, CancellationToken cancellationToken);

        Task<string> GetText(string elementId, CancellationToken cancellationToken);

        Task Submit(string elementId, CancellationToken cancellationToken);

        /// <summary>
        /// alpha, beta and gamma are orientation angles; ClearDeviceOrientation undoes this
        /// override.
        /// </summary>
        Task SetDeviceOrientation(double alpha, double beta, double gamma, CancellationToken cancellationToken);

        Task ClearDeviceOrientation(CancellationToken cancellationToken);

        /// <summary>
        /// Clicks at absolute coordinates rather than at an element.
        /// </summary>
        Task Click(int x, int y, CancellationToken cancellationToken);
    }
}
