/*
 * Translates WebDriver-style commands into calls on the automation driver, device and device
 * provider held by a Player. Most element commands first turn an element id into a widget
 * definition through the driver and look up the single widget that matches it. They then act on
 * that widget or read from it. Actions go through WidgetAction, which waits for the action to
 * complete before returning. Find requests are built by the strategy factory and can carry a
 * parent element as a hash-code constraint. Alert handling works only with an iOS device provider.
 * Coordinate taps and Back pick the Android provider first and the iOS driver second. Player is
 * assigned only in the constructor, and the class holds no other mutable state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Exceptions;
using Dalrilor.Runtime.Performance;
using Dalrilor.Runtime.Spy;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.Interpreters.Models;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.Strategies;

namespace Dalrilor.WebDriver.Interpreters
{
    /// <summary>
    /// Methods marked virtual can be overridden for other kinds of target. Several commands here
    /// throw NotImplementedException or NotSupportedException outright.
    /// </summary>
    public class AutomationDriverInterpreter : IInterpreter, IDisposable
    {
        /// <summary>
        /// Turns a locator strategy and value into a WidgetDefinition.
        /// GetWidgetDefinition(ElementRequest) and ScrollTo use it.
        /// </summary>
        private readonly StrategyFactory strategyFactory;
        /// <summary>
        /// Maps a widget to its class description. That description supplies the automation
        /// property list and per-property lookup, and this field is also passed along for suggested
        /// XPaths and source trees.
        /// </summary>
        private readonly WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// All three arguments are required. They are checked in the order player, strategyFactory,
        /// widgetClassFactory, and the ArgumentNullException names the first one that is null.
        /// </summary>
        public AutomationDriverInterpreter(Player player, StrategyFactory strategyFactory, WidgetClassFactory widgetClassFactory)
        {
            if (player == null)
            {
                throw new ArgumentNullException(nameof(player));
            }

            if (strategyFactory == null)
            {
                throw new ArgumentNullException(nameof(strategyFactory));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            this.Player = player;
            this.strategyFactory = strategyFactory;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Read through Player on every access, so it always follows Player.Driver rather than a
        /// driver captured at construction.
        /// </summary>
        public IAutomationDriver Driver => this.Player.Driver;

        public Player Player { get; private set; }

        public StrategyFactory StrategyFactory => this.strategyFactory;

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release here. Subclasses may
        /// override.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public virtual Task OpenNotifications(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the first match converted to a WebElement. When nothing matches it returns null
        /// instead of raising NoSuchElement, which is different from GetElement.
        /// </summary>
        public virtual async Task<WebElement> Element(ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));
            var widgetDefinition = this.GetWidgetDefinition(request);
            var matches = await this.Driver.Find(widgetDefinition, cancellationToken).ConfigureAwait(false);

            if (matches.Count() > 0)
            {
                return matches.First().ToWebElement();
            }

            return null;
        }

        /// <summary>
        /// Select is deferred, so ToWebElement runs only when the caller enumerates the result. No
        /// matches gives an empty sequence.
        /// </summary>
        public virtual async Task<IEnumerable<WebElement>> Elements(ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));
            var widgetDefinition = this.GetWidgetDefinition(request);
            var matches = await this.Driver.Find(widgetDefinition, cancellationToken).ConfigureAwait(false);

            return matches.Select(e => e.ToWebElement());
        }

        /// <summary>
        /// Takes a fresh spy snapshot and finds the widget at (x, y). It then walks up the Parent
        /// chain, so the list runs from the hit widget to the root. The tuple pairs the hit
        /// widget's hash code string with that list. A point with no widget gives a null id and an
        /// empty list.
        /// </summary>
        public async Task<Tuple<string, IEnumerable<SourceElement>>> GetElementByCoordinatesAsync(int x, int y, CancellationToken cancellationToken)
        {
            Dalrilor.Runtime.Spy.Spy spy = new Dalrilor.Runtime.Spy.Spy(this.Player.Driver, this.Player.Device, this.Player.DeviceProviderFactory, this.widgetClassFactory);
            // The spy must be populated before GetWidgetAtPoint can resolve a point. This is why
            // the await comes first.
            await spy.SpyAsync(false, false, cancellationToken).ConfigureAwait(false);

            SpyArea widget = spy.GetWidgetAtPoint(x, y);
            var stack = new List<SourceElement>();
            // Captured before the loop because the loop reassigns widget to each parent in turn.
            string elementId = widget?.Widget?.HashCodeString;

            while (widget != null)
            {
                SourceElement sourceElement = new SourceElement
                {
                    ClassName = widget.Widget.ClassName,
                    ClassNames = widget.Widget.ClassNames,
                    Id = widget.Widget.Id,
                    Rectangle = widget.Widget.Rectangle,
                    ElementId = widget.Widget.HashCodeString,
                    SuggestedXPath = widget.Widget.SuggestedXPath(null, null, this.widgetClassFactory)
                };

                stack.Add(sourceElement);

                // The loop ends after adding the widget whose Parent is null.
                widget = widget.Parent;
            }

            return new Tuple<string, IEnumerable<SourceElement>>(elementId, stack);
        }

        /// <summary>
        /// Resolves the id without going through GetWidget and returns the raw widget information.
        /// SingleOrDefault throws InvalidOperationException if more than one widget matches. No
        /// match raises NoSuchElement.
        /// </summary>
        public async Task<IWidgetInformation> GetElement(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            var widgetDefinition = this.Driver.GetWidgetDefinition(elementId);

            // Widget hashcodes must be unique, so if there are multiple
            // widgets, we will submit an invalid request.
            var widget = (await this.Driver.Find(widgetDefinition, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
            if (widget == null)
            {
                throw new WebDriverException(Primitives.WebDriverError.NoSuchElement);
            }

            return widget;
        }

        /// <summary>
        /// Resolves the element, taps it, then waits for the action to complete. An unknown id
        /// raises NoSuchElement before any tap.
        /// </summary>
        public virtual Task Click(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            return this.WidgetAction(elementId, async (player, widgetDefinition) =>
            {
                await player.Driver.Tap(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }, cancellationToken);
        }

        /// <summary>
        /// Uses the driver's viewport when it reports one. If the driver returns Rectangle.Empty
        /// (0,0,0,0), the device's own ViewPort is used instead, and all four fields come from
        /// whichever rectangle was chosen.
        /// </summary>
        public virtual async Task<Dalrilor.WebDriver.Models.WindowSize> GetWindowSize(CancellationToken cancellationToken)
        {
            var viewport = await this.Player.Driver.GetViewPort(cancellationToken).ConfigureAwait(false);
            if (viewport == Rectangle.Empty)
            {
                viewport = this.Player.Device.ViewPort;
            }

            return new Dalrilor.WebDriver.Models.WindowSize()
            {
                Width = viewport.Width,
                Height = viewport.Height,
                X = viewport.X,
                Y = viewport.Y
            };
        }

        /// <summary>
        /// Taps raw screen coordinates without resolving an element and without waiting afterwards.
        /// An Android provider wins if present, and the provider call runs on the thread pool.
        /// Otherwise an iOS driver gets the tap with CancellationToken.None, so this call is not
        /// tied to the caller's token. Any other setup throws NotImplementedException.
        /// </summary>
        public virtual async Task Click(ClickByCoordinateRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (this.Player.GetDeviceProvider() is Dalrilor.Runtime.Android.IAndroidDeviceProvider androidDeviceProvider)
            {
                await Task.Run(() => androidDeviceProvider.Tap(this.Player.Device, request.X, request.Y)).ConfigureAwait(false);
            }
            else if (this.Player.Driver is IiOSAutomationDriver iosAutomationDriver)
            {
                await iosAutomationDriver.Tap(request.X, request.Y, CancellationToken.None).ConfigureAwait(false);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Sends each string in order to whatever currently has input, with no target element. The
        /// wait for completion runs once after all keys. An empty collection sends nothing but
        /// still waits.
        /// </summary>
        public async Task SendKeys(IEnumerable<string> keys, CancellationToken cancellationToken)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            foreach (string key in keys)
            {
                await this.Driver.TypeOrSendKey(key, cancellationToken).ConfigureAwait(false);
            }

            await Waiter.WaitForActionComplete(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The tap comes first so the element receives the typed keys. Each string in request.Value
        /// is then sent in order. WidgetAction adds the wait after the last key.
        /// </summary>
        public virtual Task SetValue(string elementId, ValueRequest request, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);
            ValueRequest.EnsureValid(request, nameof(request));

            return this.WidgetAction(elementId, async (player, widgetDefinition) =>
            {
                await player.Driver.Tap(widgetDefinition, cancellationToken).ConfigureAwait(false);

                foreach (string key in request.Value)
                {
                    await player.Driver.TypeOrSendKey(key, cancellationToken).ConfigureAwait(false);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Resolves the element first, which raises NoSuchElement when it is missing. The operation
        /// then runs against its definition. A null arguments collection makes ToArray throw
        /// ArgumentNullException before the driver is called.
        /// </summary>
        public async Task<object> PerformOperation(string elementId, string operation, System.Collections.ObjectModel.Collection<object> arguments, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);
            var widget = await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false);

            return await this.Player.Driver.PerformOperation(widget.WidgetDefinition, operation, cancellationToken, arguments.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Same resolve, gesture and wait sequence as Click, using a double tap.
        /// </summary>
        public Task DoubleClick(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            return this.WidgetAction(elementId, (player, widgetDefinition) => player.Driver.DoubleTap(widgetDefinition, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Same resolve, gesture and wait sequence as Click, using a long click.
        /// </summary>
        public Task LongClick(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            return this.WidgetAction(elementId, (player, widgetDefinition) => player.Driver.LongClick(widgetDefinition, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Picks the first Swipe overload whose inputs are all present, testing from the most
        /// specific form to the least. For example, XOffset=100, YOffset=0 and Speed=500 with no
        /// coordinates lands in the second branch as Swipe(def, 500, 100, 0). Direction plus Speed
        /// without Delta skips the third and fourth branches and reaches the direction-only one, so
        /// Speed is dropped.
        /// </summary>
        public virtual Task Flick(FlickRequest request, CancellationToken cancellationToken)
        {
            FlickRequest.EnsureValid(request, nameof(request));

            // The full form needs start coordinates, offsets and speed together. Missing
            // coordinates fall through to the offset-only form.
            if (request.XCoordinate.HasValue && request.YCoordinate.HasValue && request.XOffset.HasValue && request.YOffset.HasValue && request.Speed.HasValue)
            {
                return this.WidgetAction(request.Element, (player, widgetDefinition) => player.Driver.Swipe(widgetDefinition, request.Speed.Value, request.XCoordinate.Value, request.YCoordinate.Value, request.XOffset.Value, request.YOffset.Value, cancellationToken), cancellationToken);
            }

            if (request.XOffset.HasValue && request.YOffset.HasValue && request.Speed.HasValue)
            {
                return this.WidgetAction(request.Element, (player, widgetDefinition) => player.Driver.Swipe(widgetDefinition, request.Speed.Value, request.XOffset.Value, request.YOffset.Value, cancellationToken), cancellationToken);
            }

            if (request.Direction.HasValue && request.Speed.HasValue && request.Delta.HasValue)
            {
                return this.WidgetAction(request.Element, (player, widgetDefinition) => player.Driver.Swipe(widgetDefinition, request.Direction.Value, request.Delta.Value, request.Speed.Value, cancellationToken), cancellationToken);
            }

            if (request.Direction.HasValue && request.Delta.HasValue)
            {
                return this.WidgetAction(request.Element, (player, widgetDefinition) => player.Driver.Swipe(widgetDefinition, request.Direction.Value, request.Delta.Value, cancellationToken), cancellationToken);
            }

            if (request.Direction.HasValue)
            {
                return this.WidgetAction(request.Element, (player, widgetDefinition) => player.Driver.Swipe(widgetDefinition, request.Direction.Value, cancellationToken), cancellationToken);
            }

            // Reached when no branch matched, for example when only XOffset is set. Every field is
            // echoed in the message so the caller can see what was sent.
            throw new ArgumentException(string.Format("Invalid flick combination: flicking on {0} using direction: {1}, x: {2}, y: {3}, xOffset: {4}, yOffset: {5}, delta: {6},  speed: {7}", request.Element, request.Direction, request.XCoordinate, request.YCoordinate, request.XOffset, request.YOffset, request.Delta, request.Speed));
        }

        /// <summary>
        /// Throws NoSuchElement for an unknown id. Otherwise returns the resolved widget's Text as
        /// reported.
        /// </summary>
        public virtual async Task<string> GetText(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            return (await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false)).WidgetInformation.Text;
        }

        /// <summary>
        /// The element name is the widget's ClassName, not an id or label.
        /// </summary>
        public async Task<string> GetName(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            return (await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false)).WidgetInformation.ClassName;
        }

        /// <summary>
        /// Asks the driver for the rectangle directly first. When it returns null, the code falls
        /// back to resolving the widget and reading its display rectangle. An unknown id then
        /// raises NoSuchElement. Widget information that is not IWidgetDisplayInformation raises
        /// NotSupportedException.
        /// </summary>
        public async Task<LocationResponse> GetLocation(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            var widgetDefinition = this.Player.Driver.GetWidgetDefinition(elementId);
            var rectangle = await this.Driver.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            if (rectangle != null)
            {
                return new LocationResponse()
                {
                    X = rectangle.Value.X,
                    Y = rectangle.Value.Y
                };
            }

            if ((await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false)).WidgetInformation is IWidgetDisplayInformation widget)
            {
                return new LocationResponse()
                {
                    X = widget.Rectangle.X,
                    Y = widget.Rectangle.Y
                };
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Follows the same two-step lookup as GetLocation, but returns height and width instead of
        /// position.
        /// </summary>
        public async Task<SizeResponse> GetSize(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            var widgetDefinition = this.Player.Driver.GetWidgetDefinition(elementId);
            var rectangle = await this.Driver.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            if (rectangle != null)
            {
                return new SizeResponse()
                {
                    Height = rectangle.Value.Height,
                    Width = rectangle.Value.Width
                };
            }

            if ((await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false)).WidgetInformation is IWidgetDisplayInformation widget)
            {
                return new SizeResponse()
                {
                    Height = widget.Rectangle.Height,
                    Width = widget.Rectangle.Width
                };
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Unlike GetLocation and GetSize, there is no widget fallback here. A null rectangle from
        /// the driver goes straight to NotSupportedException.
        /// </summary>
        public async Task<RectResponse> GetRect(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            var widgetDefinition = this.Player.Driver.GetWidgetDefinition(elementId);
            var rectangle = await this.Driver.GetRectangle(widgetDefinition, cancellationToken).ConfigureAwait(false);
            if (rectangle != null)
            {
                return new RectResponse()
                {
                    X = rectangle.Value.X,
                    Y = rectangle.Value.Y,
                    Height = rectangle.Value.Height,
                    Width = rectangle.Value.Width
                };
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Visibility comes only from display information. Widgets that do not carry it raise
        /// NotSupportedException rather than returning false.
        /// </summary>
        public virtual async Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);

            if ((await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false)).WidgetInformation is IWidgetDisplayInformation widget)
            {
                return widget.Visible;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Resolves the element, then fetches the full IWidget for its definition. The widget's
        /// class supplies the list of automation properties. The same widget instance is then
        /// handed to Driver.GetProperties along with that list, and its Properties dictionary is
        /// returned afterwards, so the driver call has to come first.
        /// </summary>
        public async Task<IDictionary<string, object>> GetProperties(string elementId, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);
            var element = await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false);

            IWidget widget = await this.Driver.GetWidget(element.WidgetDefinition, cancellationToken).ConfigureAwait(false);
            var widgetClass = this.widgetClassFactory.GetWidgetClass(widget);

            var properties = widgetClass.AutomationProperties.ToArray();

            await this.Driver.GetProperties(widget, properties, cancellationToken).ConfigureAwait(false);

            return widget.Properties;
        }

        /// <summary>
        /// Resolving the element first makes an unknown id fail with NoSuchElement before any
        /// property is written. The write itself goes by widget definition and property name.
        /// </summary>
        public async Task SetProperty(string elementId, string propertyName, object propertyValue, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);
            var element = await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false);

            IWidget widget = await this.Driver.GetWidget(element.WidgetDefinition, cancellationToken).ConfigureAwait(false);

            await this.Driver.SetProperty(element.WidgetDefinition, propertyName, propertyValue, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// When the widget's class declares the property, that definition is used. Otherwise an ad
        /// hoc WidgetProperty is built with the raw name as its Getter and object as its Type, so
        /// undeclared names are still passed to the driver.
        /// </summary>
        public async Task<object> GetProperty(string elementId, string propertyName, CancellationToken cancellationToken)
        {
            this.EnsureValidElementId(elementId);
            var element = await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false);

            IWidget widget = await this.Driver.GetWidget(element.WidgetDefinition, cancellationToken).ConfigureAwait(false);
            var widgetClass = this.widgetClassFactory.GetWidgetClass(widget);

            var property = widgetClass.GetWidgetProperty(propertyName);

            if (property != null)
            {
                return await this.Driver.GetProperty(element.WidgetDefinition, property, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await this.Driver.GetProperty(element.WidgetDefinition, new WidgetProperty() { Getter = propertyName, Type = typeof(object) }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Spies every hierarchy and indexes all of their widgets twice: by Id, skipping null or
        /// empty ids, and by each class name. For example, widget A (id "x", classes Button and
        /// View) and widget B (id "x", class View) give widgetsById["x"] = [A, B],
        /// widgetsByClass["Button"] = [A] and widgetsByClass["View"] = [A, B]. Each root is then
        /// converted with both indexes.
        /// </summary>
        public virtual async Task<object> GetSource(CancellationToken cancellationToken)
        {
            var hierarchies = await this.Player.Driver.Spy(false, cancellationToken).ConfigureAwait(false);

            var widgetsByClass = new Dictionary<string, List<IWidget>>();
            var widgetsById = new Dictionary<string, List<IWidget>>();

            foreach (var hierarchy in hierarchies)
            {
                foreach (var item in hierarchy.SelfAndDescendants)
                {
                    if (!string.IsNullOrEmpty(item.Id))
                    {
                        if (!widgetsById.ContainsKey(item.Id))
                        {
                            widgetsById.Add(item.Id, new List<IWidget>());
                        }

                        widgetsById[item.Id].Add(item);
                    }

                    // A widget with several class names is added to several lists. Within each
                    // list, widgets keep the traversal order of SelfAndDescendants.
                    foreach (var className in item.ClassNames)
                    {
                        if (!widgetsByClass.ContainsKey(className))
                        {
                            widgetsByClass.Add(className, new List<IWidget>());
                        }

                        widgetsByClass[className].Add(item);
                    }
                }
            }

            // ToArray builds every SourceElement before returning, rather than handing back a
            // deferred query over the indexes.
            return hierarchies.Select(e => e.ToSourceElement(widgetsByClass, widgetsById, widgetClassFactory)).ToArray();
        }

        /// <summary>
        /// Prefers Cancel, then OK. An alert with exactly one button has that button clicked
        /// whatever its label.
        /// </summary>
        public async Task DismissAlert(CancellationToken cancellationToken)
        {
            await this.HandleAlert(new string[] { "Cancel", "OK" }, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Looks only for OK, except that a single-button alert has its only button clicked
        /// regardless of label.
        /// </summary>
        public async Task AcceptAlert(CancellationToken cancellationToken)
        {
            await this.HandleAlert(new string[] { "OK" }, cancellationToken).ConfigureAwait(false);
        }

        public async Task ClickAlertButton(string button, CancellationToken cancellationToken)
        {
            await this.ClickAlertButtonInner(button, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only an iOS device provider can list alert buttons. A null or empty list means no alert
        /// is open. Any other provider raises NotSupportedException.
        /// </summary>
        public async Task<IEnumerable<string>> GetAlertButtons(CancellationToken cancellationToken)
        {
            IEnumerable<string> buttonLabels;

            if (this.Player.GetDeviceProvider() is Dalrilor.Runtime.iOS.IiOSDeviceProvider deviceProvider)
            {
                buttonLabels = await deviceProvider.GetAlertButtons(this.Player.Device, cancellationToken).ConfigureAwait(false);

                if (buttonLabels == null || buttonLabels.Count() == 0)
                {
                    throw new WebDriverException(Primitives.WebDriverError.NoAlertOpenError);
                }

                return buttonLabels;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Only null counts as no alert. An empty string is returned as the alert text.
        /// </summary>
        public async Task<string> GetAlertText(CancellationToken cancellationToken)
        {
            if (this.Player.GetDeviceProvider() is Dalrilor.Runtime.iOS.IiOSDeviceProvider deviceProvider)
            {
                string alertText = await deviceProvider.GetAlertText(this.Player.Device, cancellationToken).ConfigureAwait(false);

                if (alertText == null)
                {
                    throw new WebDriverException(Primitives.WebDriverError.NoAlertOpenError);
                }

                return alertText;
            }

            throw new NotSupportedException();
        }

        public virtual Task NavigateTo(string url, CancellationToken cancellationToken)
        {
            throw new NotImplementedException("The NavigateTo operation is not supported on native applications.");
        }

        /// <summary>
        /// Dispatches the same way as Click by coordinates: the Android provider on the thread pool
        /// first, otherwise the iOS driver with CancellationToken.None, otherwise
        /// NotImplementedException. No completion wait follows.
        /// </summary>
        public async Task Back(CancellationToken cancellationToken)
        {
            if (this.Player.GetDeviceProvider() is Dalrilor.Runtime.Android.IAndroidDeviceProvider androidDeviceProvider)
            {
                await Task.Run(() => androidDeviceProvider.Back(this.Player.Device)).ConfigureAwait(false);
            }
            else if (this.Player.Driver is IiOSAutomationDriver iosAutomationDriver)
            {
                await iosAutomationDriver.Back(CancellationToken.None).ConfigureAwait(false);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Passed straight to the driver without any completion wait.
        /// </summary>
        public Task DismissKeyboard(CancellationToken cancellationToken)
        {
            return this.Driver.DismissKeyboard(cancellationToken);
        }

        /// <summary>
        /// Null is allowed here, unlike in other element commands. A null id asks the driver to
        /// clear with a null definition, with no lookup and no wait. A non-null id is resolved and
        /// cleared through WidgetAction.
        /// </summary>
        public Task ClearText(string elementId, CancellationToken cancellationToken)
        {
            if (elementId == null)
            {
                return this.Driver.ClearText(null, cancellationToken);
            }

            return this.WidgetAction(elementId, async (player, widgetDefinition) =>
            {
                await player.Driver.ClearText(widgetDefinition, cancellationToken).ConfigureAwait(false);
            }, cancellationToken);
        }

        public Task ScrollToVisible(string elementId, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// elementId names the container to scroll, and scrollToRequest locates the target. The
        /// target definition is built with true in the slot that GetWidgetDefinition fills from
        /// request.IgnoreVisibility.
        /// </summary>
        public async Task ScrollTo(string elementId, ScrollToRequest scrollToRequest, CancellationToken cancellationToken)
        {
            if (scrollToRequest == null)
            {
                throw new ArgumentNullException(nameof(scrollToRequest));
            }

            var widgetDefinition = this.strategyFactory.GetWidgetDefinition(scrollToRequest.Using, scrollToRequest.Value, true);

            var windowSize = await this.GetWindowSize(cancellationToken).ConfigureAwait(false);
            // Only width and height are kept, and the origin is forced to zero. A window of X=0,
            // Y=40, 1080x1920 becomes the rectangle (0, 0, 1080, 1920).
            var viewPort = new Rectangle(0, 0, windowSize.Width, windowSize.Height);

            // Forward and backward scrolling use the overload that takes a direction and
            // ScrollTimeout. Any other direction uses the plain overload, so Direction and
            // ScrollTimeout are not passed to it.
            if (scrollToRequest.Direction == Direction.FORWARD || scrollToRequest.Direction == Direction.BACKWARD)
            {
                await this.WidgetAction(elementId, (player, container) => player.Driver.ScrollTo(viewPort, container, widgetDefinition, scrollToRequest.Direction, scrollToRequest.ScrollTimeout, cancellationToken), cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await this.WidgetAction(elementId, (player, container) => player.Driver.ScrollTo(viewPort, container, widgetDefinition, cancellationToken), cancellationToken).ConfigureAwait(false);
            }
        }

        public virtual Task Submit(string elementId, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public virtual Task<string> GetUrl(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task GoToHomeScreen(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public virtual Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The timeout request is accepted and ignored. The task completes immediately.
        /// </summary>
        public Task SetTimeout(SetTimeoutRequest timeout, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public async Task<IList<PerformanceMetric>> GetPerfomanceData(CancellationToken cancellationToken)
        {
            return await this.Driver.GetPerformanceData(cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Script and arguments go to the driver unchanged. Only a null request is rejected here.
        /// </summary>
        public Task<object> Execute(ExecuteRequest executeRequest, CancellationToken cancellationToken)
        {
            if (executeRequest == null)
            {
                throw new ArgumentNullException(nameof(executeRequest));
            }

            return this.Driver.Execute(executeRequest.Script, executeRequest.Arguments, cancellationToken);
        }

        public Task ApplySettings(Dictionary<string, object> settings, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        #region Utility methods
        /// <summary>
        /// Rejects only null. An empty string passes and is left to the driver lookup.
        /// </summary>
        private void EnsureValidElementId(string elementId)
        {
            if (elementId == null)
            {
                throw new ArgumentNullException(nameof(elementId));
            }
        }

        /// <summary>
        /// Shared resolver for element ids. The id becomes a definition through the driver, and the
        /// match is expected to be unique. More than one match makes SingleOrDefault throw
        /// InvalidOperationException. When result.Found is false, NoSuchElement is raised. Callers
        /// get both the definition, used for later driver calls, and the widget information.
        /// </summary>
        private async Task<ResolvedWidget> GetWidget(string elementId, CancellationToken cancellationToken)
        {
            var widgetDefinition = this.Player.Driver.GetWidgetDefinition(elementId);

            // Widget hashcodes must be unique, so if there are multiple
            // widgets, we will submit an invalid request.
            var widget = (await this.Player.Driver.Find(widgetDefinition, cancellationToken).ConfigureAwait(false)).SingleOrDefault();

            var result = new ResolvedWidget()
            {
                WidgetDefinition = widgetDefinition,
                WidgetInformation = widget
            };

            if (!result.Found)
            {
                throw new WebDriverException(Primitives.WebDriverError.NoSuchElement);
            }

            return result;
        }

        /// <summary>
        /// Order is resolve, act, then wait. An unknown id fails before the action runs. If the
        /// action throws, the wait is skipped. Every command routed through here returns only after
        /// Waiter.WaitForActionComplete finishes.
        /// </summary>
        private async Task WidgetAction(string elementId, Func<Player, WidgetDefinition, Task> action, CancellationToken cancellationToken)
        {
            var element = await this.GetWidget(elementId, cancellationToken).ConfigureAwait(false);

            await action.Invoke(this.Player, element.WidgetDefinition).ConfigureAwait(false);
            await Waiter.WaitForActionComplete(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the search definition from the request's strategy, value and visibility flag. A
        /// non-empty ParentElement is attached as a Parent definition whose only property is the
        /// driver's hash-code property set to that id. A null or empty ParentElement leaves the
        /// definition without a parent.
        /// </summary>
        private WidgetDefinition GetWidgetDefinition(ElementRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var widgetDefinition = this.strategyFactory.GetWidgetDefinition(request.Using, request.Value, request.IgnoreVisibility);

            if (!string.IsNullOrEmpty(request.ParentElement))
            {
                var parent = new WidgetDefinition();
                parent.Properties.Add(this.Driver.HashCodePropertyName, request.ParentElement);

                widgetDefinition.Parent = parent;
            }

            return widgetDefinition;
        }

        /// <summary>
        /// Reads the open alert's buttons, which raises NoAlertOpenError if there are none. A
        /// single button is clicked directly. Otherwise the first preferred label found is clicked.
        /// Matching here uses the array's default case-sensitive Contains, so with ["Cancel", "OK"]
        /// a dismiss clicks Cancel, while ["Allow", "Deny"] or ["ok", "cancel"] match nothing and
        /// raise NoAlertOpenError.
        /// </summary>
        private async Task HandleAlert(string[] actionButtons, CancellationToken cancellationToken)
        {
            string[] actualButtons = (await this.GetAlertButtons(cancellationToken).ConfigureAwait(false)).ToArray();

            if (actualButtons.Length == 1)
            {
                await this.ClickAlertButton(actualButtons[0], cancellationToken).ConfigureAwait(false);
            }
            else
            {
                bool buttonClicked = false;

                foreach (string button in actionButtons)
                {
                    if (actualButtons.Contains(button))
                    {
                        await this.ClickAlertButton(button, cancellationToken).ConfigureAwait(false);
                        buttonClicked = true;
                        break;
                    }
                }

                if (!buttonClicked)
                {
                    throw new WebDriverException(Primitives.WebDriverError.NoAlertOpenError);
                }
            }
        }

        /// <summary>
        /// Queries the iOS provider for buttons again before clicking, so each HandleAlert click
        /// reads the button list twice. A null list means no alert, and a label that is not present
        /// raises ElementNotVisible. The presence check ignores case, but the caller's original
        /// string is what gets sent to the provider.
        /// </summary>
        private async Task ClickAlertButtonInner(string button, CancellationToken cancellationToken)
        {
            if (this.Player.GetDeviceProvider() is Dalrilor.Runtime.iOS.IiOSDeviceProvider deviceProvider)
            {
                var alertButtons = await deviceProvider.GetAlertButtons(this.Player.Device, cancellationToken).ConfigureAwait(false);
                if (alertButtons == null)
                {
                    throw new WebDriverException(Primitives.WebDriverError.NoAlertOpenError);
                }

                if (!alertButtons.Contains(button, StringComparer.OrdinalIgnoreCase))
                {
                    throw new WebDriverException(Primitives.WebDriverError.ElementNotVisible);
                }

                await deviceProvider.ClickAlertButton(this.Player.Device, button, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
