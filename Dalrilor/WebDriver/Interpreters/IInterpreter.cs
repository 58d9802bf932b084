/*
 * Declares the asynchronous contract a session is driven through: finding elements, acting on them
 * by id or by coordinates, reading their text, geometry and properties, handling alerts, the
 * keyboard and navigation, and fetching the source and performance data. Every operation takes a
 * CancellationToken, so a caller can abandon a slow round-trip. The interface extends IDisposable,
 * so whoever creates an implementation is responsible for disposing it when the session ends.
 */
using Dalrilor.Runtime;
using Dalrilor.Runtime.Performance;
using Dalrilor.WebDriver.Interpreters.Models;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.Strategies;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Interpreters
{
    public interface IInterpreter : IDisposable
    {
        /// <summary>
        /// Exposes a StrategyFactory alongside the commands, so code that holds only an
        /// IInterpreter can still reach locator strategies.
        /// </summary>
        StrategyFactory StrategyFactory { get; }

        /// <summary>
        /// Element resolves a single match for the request, while Elements below returns every
        /// match for the same kind of ElementRequest.
        /// </summary>
        Task<WebElement> Element(ElementRequest request, CancellationToken cancellationToken);

        Task<IEnumerable<WebElement>> Elements(ElementRequest request, CancellationToken cancellationToken);

        Task OpenNotifications(CancellationToken cancellationToken);

        Task<IWidgetInformation> GetElement(string elementId, CancellationToken cancellationToken);

        /// <summary>
        /// Looks up by screen point rather than by element id, and returns a string paired with a
        /// sequence of SourceElement values.
        /// </summary>
        Task<Tuple<string, IEnumerable<SourceElement>>> GetElementByCoordinatesAsync(int x, int y, CancellationToken cancellationToken);

        /// <summary>
        /// Click is overloaded: this form targets an element id, and the other takes a
        /// ClickByCoordinateRequest.
        /// </summary>
        Task Click(string elementId, CancellationToken cancellationToken);

        Task<WindowSize> GetWindowSize(CancellationToken cancellationToken);

        Task Click(ClickByCoordinateRequest request, CancellationToken cancellationToken);

        Task Reload(bool ignoreCache, CancellationToken cancellationToken);

        Task SetValue(string elementId, ValueRequest request, CancellationToken cancellationToken);

        Task SendKeys(IEnumerable<string> keys, CancellationToken cancellationToken);

        Task DoubleClick(string elementId, CancellationToken cancellationToken);

        Task LongClick(string elementId, CancellationToken cancellationToken);

        Task Flick(FlickRequest request, CancellationToken cancellationToken);

        Task<IList<PerformanceMetric>> GetPerfomanceData(CancellationToken cancellationToken);

        Task<string> GetText(string elementId, CancellationToken cancellationToken);

        Task<string> GetName(string elementId, CancellationToken cancellationToken);

        Task<LocationResponse> GetLocation(string elementId, CancellationToken cancellationToken);

        Task<SizeResponse> GetSize(string elementId, CancellationToken cancellationToken);

        Task<RectResponse> GetRect(string elementId, CancellationToken cancellationToken);

        Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken);

        /// <summary>
        /// Property values travel as object in both GetProperty and SetProperty, so this contract
        /// does not fix their type.
        /// </summary>
        Task<object> GetProperty(string elementId, string propertyName, CancellationToken cancellationToken);

        Task SetProperty(string elementId, string propertyName, object propertyValue, CancellationToken cancellationToken);

        /// <summary>
        /// Arguments are an untyped Collection of object, so an operation can take any number of
        /// values of any type.
        /// </summary>
        Task<object> PerformOperation(string elementId, string operation, Collection<object> arguments, CancellationToken cancellationToken);

        Task<IDictionary<string, object>> GetProperties(string elementId, CancellationToken cancellationToken);

        Task<object> GetSource(CancellationToken cancellationToken);

        Task NavigateTo(string url, CancellationToken cancellationToken);

        Task<string> GetUrl(CancellationToken cancellationToken);

        Task Back(CancellationToken cancellationToken);

        Task DismissAlert(CancellationToken cancellationToken);

        Task AcceptAlert(CancellationToken cancellationToken);

        Task ClickAlertButton(string button, CancellationToken cancellationToken);

        Task<IEnumerable<string>> GetAlertButtons(CancellationToken cancellationToken);

        Task<string> GetAlertText(CancellationToken cancellationToken);

        Task DismissKeyboard(CancellationToken cancellationToken);

        Task ClearText(string elementId, CancellationToken cancellationToken);

        Task ScrollTo(string elementId, ScrollToRequest scrollToRequest, CancellationToken cancellationToken);

        Task ScrollToVisible(string elementId, CancellationToken cancellationToken);

        Task Submit(string elementId, CancellationToken cancellationToken);

        Task GoToHomeScreen(CancellationToken cancellationToken);

        Task SetTimeout(SetTimeoutRequest timeout, CancellationToken cancellationToken);

        Task<object> Execute(ExecuteRequest executeRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Settings arrive as a name-to-value dictionary whose values are untyped objects.
        /// </summary>
        Task ApplySettings(Dictionary<string, object> settings, CancellationToken cancellationToken);
    }
}
