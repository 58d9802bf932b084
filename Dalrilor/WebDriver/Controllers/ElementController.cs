/*
 * Exposes WebDriver-style HTTP endpoints for finding elements and acting on them within a session,
 * and forwards each one to the session's interpreter. A single-element lookup polls the
 * interpreter every 100 ms until it gets a match or the session's implicit wait timeout passes. It
 * then records the locator value against the returned element id in the session's ElementIds map.
 * Actions such as clicks, flicks, clearing and scrolling run through the session logger's
 * LogAction, which is given the action, the session id, a message and a screenshot callback. Some
 * messages pass the id through ResolveElementId, so they show the recorded locator value instead
 * of the raw id.
 */
namespace Dalrilor.WebDriver.Controllers
{
    using Microsoft.AspNetCore.Mvc;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.WebDriver.Interpreters.Models;
    using Dalrilor.WebDriver.Logger;
    using Dalrilor.WebDriver.Models;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// ServiceFilter resolves this filter from dependency injection and applies it to every action
    /// here; some actions add a running-session filter on top.
    /// </summary>
    [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
    public class ElementController : WebDriverController
    {
        /// <summary>
        /// Asks the interpreter for whatever lies at point (X, Y) and wraps the returned id and
        /// element list in an ElementAction named "elementByCoordinates"; there is no waiting and
        /// no alias tracking.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/dalrilor/elementByCoordinates")]
        [HttpPost]
        public async Task<ElementAction> GetElementByCoordinates([FromBody] ElementByCoordinateRequest request, CancellationToken cancellationToken)
        {
            // A missing body binds to null, so it is rejected before request.X is read.
            if (request == null)
            {
                throw new InvalidOperationException();
            }

            var (elementId, elements) = await this.Session.Interpreter.GetElementByCoordinatesAsync(request.X, request.Y, cancellationToken).ConfigureAwait(false);

            ElementAction model = new ElementAction()
            {
                ActionName = new ActionName("elementByCoordinates"),
                ElementId = elementId,
                Elements = elements,
            };

            return model;
        }

        /// <summary>
        /// Goes through ElementWithWait, so the response can be held back for up to the implicit
        /// wait timeout, and a miss becomes a NoSuchElement error rather than an empty result.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element")]
        [HttpPost]
        public async Task<WebElement> Element([FromBody] ElementRequest request, CancellationToken cancellationToken)
        {
            // Validation happens once, before polling starts, instead of on every retry.
            ElementRequest.EnsureValid(request, nameof(request));
            var element = await this.ElementWithWait(request, cancellationToken).ConfigureAwait(false);
            return element;
        }

        /// <summary>
        /// Makes a single interpreter call with no retry and no alias tracking; whatever the
        /// interpreter returns, including an empty sequence, is sent back as is.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/elements")]
        [HttpPost]
        public async Task<IEnumerable<WebElement>> Elements([FromBody] ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));
            var elements = await this.Session.Interpreter.Elements(request, cancellationToken).ConfigureAwait(false);
            return elements;
        }

        /// <summary>
        /// Scopes the lookup by copying the route's elementId into request.ParentElement, then
        /// reuses Element, so validation, waiting and tracking all apply to the child search.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/element")]
        [HttpPost]
        public Task<WebElement> ElementInElement(string elementId, [FromBody] ElementRequest request, CancellationToken cancellationToken)
        {
            // This check is needed here because ParentElement is assigned before Element gets to
            // validate the request.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            request.ParentElement = elementId;
            return this.Element(request, cancellationToken);
        }

        /// <summary>
        /// Same as ElementInElement but for many matches, and it inherits the no-wait behaviour of
        /// Elements.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/elements")]
        [HttpPost]
        public Task<IEnumerable<WebElement>> ElementsInElement(string elementId, [FromBody] ElementRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            ElementRequest.EnsureValid(request, nameof(request));
            request.ParentElement = elementId;
            return this.Elements(request, cancellationToken);
        }

        /// <summary>
        /// Only the class-level session filter guards this action, unlike the getters further down.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}")]
        [HttpGet]
        public Task<IWidgetInformation> GetElement(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetElement(elementId, cancellationToken);
        }

        /// <summary>
        /// The message names the element by its recorded locator value when there is one. For
        /// example, if a lookup with value "Save" returned id "e1", the message reads "Clicking on
        /// element Save", while an untracked "e9" gives "Clicking on element e9".
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/click")]
        [HttpPost]
        public Task Click(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.Click(elementId, cancellationToken),
                this.Session.Id,
                $"Clicking on element {this.ResolveElementId(elementId)}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Setting a value is not wrapped in LogAction, so it gets no log message or screenshot
        /// callback.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/value")]
        [HttpPost]
        public Task SetValue(string elementId, [FromBody] ValueRequest request, CancellationToken cancellationToken)
        {
            ValueRequest.EnsureValid(request, nameof(request));
            return this.Session.Interpreter.SetValue(elementId, request, cancellationToken);
        }

        /// <summary>
        /// The target comes from the body's Element field, and the message uses that raw value
        /// without alias resolution.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/touch/click")]
        [HttpPost]
        public Task TouchClick([FromBody] TouchRequest request, CancellationToken cancellationToken)
        {
            TouchRequest.EnsureValid(request, nameof(request));

            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.Click(request.Element, cancellationToken),
                this.Session.Id,
                $"Clicking on {request.Element}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Validates the touch request, then runs the interpreter's DoubleClick through LogAction;
        /// the message shows the raw element value.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/touch/doubleclick")]
        [HttpPost]
        public Task DoubleClick([FromBody] TouchRequest request, CancellationToken cancellationToken)
        {
            TouchRequest.EnsureValid(request, nameof(request));

            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.DoubleClick(request.Element, cancellationToken),
                this.Session.Id,
                $"Double clicking on element {request.Element}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Validates the touch request, then runs the interpreter's LongClick through LogAction;
        /// the message shows the raw element value.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/touch/longclick")]
        [HttpPost]
        public Task LongClick([FromBody] TouchRequest request, CancellationToken cancellationToken)
        {
            TouchRequest.EnsureValid(request, nameof(request));

            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.LongClick(request.Element, cancellationToken),
                this.Session.Id,
                $"Long click on element {request.Element}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// The whole FlickRequest goes to the interpreter; the log message spells out the element,
        /// start point, offsets and speed.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/touch/flick")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task Flick([FromBody] FlickRequest request, CancellationToken cancellationToken)
        {
            FlickRequest.EnsureValid(request, nameof(request));

            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.Flick(request, cancellationToken),
                this.Session.Id,
                $"Flicking on {request.Element} from ({request.XCoordinate},{request.YCoordinate}) in direction ({request.XOffset},{request.YOffset}) at a speed of ({request.Speed})",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Overloads Click by parameter type; the different route is what tells the two actions
        /// apart.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/touch/clickByCoordinate")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task Click([FromBody] ClickByCoordinateRequest request, CancellationToken cancellationToken)
        {
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.Click(request, cancellationToken),
                this.Session.Id,
                $"Clicking on ({request.X},{request.Y})",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Route parameter names match case-insensitively, so {sessionid} here binds the same way
        /// as {sessionId} elsewhere.
        /// </summary>
        [Route("wd/hub/session/{sessionid}/element/{elementId}/text")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<string> GetText(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetText(elementId, cancellationToken);
        }

        [Route("wd/hub/session/{sessionid}/element/{elementId}/name")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<string> GetName(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetName(elementId, cancellationToken);
        }

        [Route("wd/hub/session/{sessionid}/element/{elementId}/location")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<LocationResponse> GetLocation(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetLocation(elementId, cancellationToken);
        }

        [Route("wd/hub/session/{sessionid}/element/{elementId}/size")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<SizeResponse> GetSize(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetSize(elementId, cancellationToken);
        }

        [Route("wd/hub/session/{sessionid}/element/{elementId}/rect")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<RectResponse> GetRect(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetRect(elementId, cancellationToken);
        }

        [Route("wd/hub/session/{sessionid}/element/{elementId}/displayed")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetDisplayed(elementId, cancellationToken);
        }

        /// <summary>
        /// The return type is object, so the response carries whatever value type the interpreter
        /// yields for this property.
        /// </summary>
        [Route("wd/hub/session/{sessionid}/element/{elementId}/property/{propertyName}")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<object> GetProperty(string elementId, string propertyName, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetProperty(elementId, propertyName, cancellationToken);
        }

        /// <summary>
        /// The property name and value both come from the body, while the element comes from the
        /// route.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/property")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public async Task SetProperty(string elementId, [FromBody] PropertyRequest request, CancellationToken cancellationToken)
        {
            await this.Session.Interpreter.SetProperty(elementId, request.PropertyName, request.PropertyValue, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the operation name and its argument list straight through, and returns the
        /// interpreter's result unchanged to the caller.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/perform")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public async Task<object> PerformOperation(string elementId, [FromBody] OperationRequest request, CancellationToken cancellationToken)
        {
            return await this.Session.Interpreter.PerformOperation(elementId, request.Operation, request.Arguments, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This shares its path with the POST SetProperty route; the HTTP verb decides which of the
        /// two runs. It returns every property at once.
        /// </summary>
        [Route("wd/hub/session/{sessionid}/element/{elementId}/property")]
        [HttpGet]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task<IDictionary<string, object>> GetProperties(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Interpreter.GetProperties(elementId, cancellationToken);
        }

        /// <summary>
        /// Runs the interpreter's ClearText inside LogAction, with the message built from
        /// ResolveElementId.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/clear")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task Clear(string elementId, CancellationToken cancellationToken)
        {
            // This resolves the alias as Click does, so an id that was never tracked falls back
            // to the raw id.
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.ClearText(elementId, cancellationToken),
                this.Session.Id,
                $"Clearing the text of the {this.ResolveElementId(elementId)} element",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Runs the interpreter's Submit inside LogAction, with the message built from
        /// ResolveElementId.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/submit")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task Submit(string elementId, CancellationToken cancellationToken)
        {
            // This resolves the alias as Click does, so an id that was never tracked falls back
            // to the raw id.
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.Submit(elementId, cancellationToken),
                this.Session.Id,
                $"Clearing the {this.ResolveElementId(elementId)} form",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Unlike the neighbouring actions, this message shows the raw elementId and not a resolved
        /// alias.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/dalrilor/scrollToVisible")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task ScrollToVisible(string elementId, CancellationToken cancellationToken)
        {
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.ScrollToVisible(elementId, cancellationToken),
                this.Session.Id,
                $"Scrolling to the element {elementId}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Scrolls inside the element given in the route; the body's Value names the target, as
        /// shown in the log message.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/element/{elementId}/dalrilor/scrollTo")]
        [HttpPost]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        public Task ScrollTo(string elementId, [FromBody] ScrollToRequest scrollToRequest, CancellationToken cancellationToken)
        {
            // The body must be checked before LogAction, because the message interpolation reads
            // scrollToRequest.Value.
            if (scrollToRequest == null)
            {
                throw new ArgumentOutOfRangeException(nameof(scrollToRequest));
            }

            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.ScrollTo(elementId, scrollToRequest, cancellationToken),
                this.Session.Id,
                $"Scrolling to the element {scrollToRequest.Value} in the element {this.ResolveElementId(elementId)}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Polls Elements every 100 ms. It stops once a non-empty result appears or the implicit
        /// wait timeout has passed, then records aliases for whatever came back. On timeout, the
        /// last result is returned as is rather than raising an error.
        /// </summary>
        private async Task<IEnumerable<WebElement>> ElementsWithWait(ElementRequest request, CancellationToken cancellationToken)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            while (true)
            {
                var elements = await this.Session.Interpreter.Elements(request, cancellationToken).ConfigureAwait(false);
                // && binds tighter than ||, so the condition reads as (non-null and non-empty) or
                // timed out.
                if (elements != null && elements.Any() || watch.Elapsed > this.Session.Timeouts.ImplicitWaitTimeout)
                {
                    this.TrackElement(elements, request);
                    return elements;
                }

                await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks for a match before checking the deadline. A result found on a poll that ends
        /// after the timeout still wins; only a miss past the deadline throws.
        /// </summary>
        private async Task<WebElement> ElementWithWait(ElementRequest request, CancellationToken cancellationToken)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            while (true)
            {
                var element = await this.Session.Interpreter.Element(request, cancellationToken).ConfigureAwait(false);
                // A wrapper with a null Element id counts as a miss and triggers another poll.
                if (element != null && element.Element != null)
                {
                    // Index 0 stays at or below 1, so the stored alias gets no numeric suffix.
                    this.TrackElement(element, request, 0);
                    return element;
                }

                // The comparison is strict, so with a zero timeout a miss throws as soon as any
                // time has elapsed.
                if (watch.Elapsed > this.Session.Timeouts.ImplicitWaitTimeout)
                {
                    throw this.GenerateNotFoundException(request);
                }

                await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Maps an element id to its recorded alias for log messages. If there is no session, no
        /// map or no entry, it returns the id unchanged.
        /// </summary>
        private string ResolveElementId(string elementId)
        {
            if (this.Session == null || this.Session.ElementIds == null || !this.Session.ElementIds.ContainsKey(elementId))
            {
                return elementId;
            }

            return this.Session.ElementIds[elementId];
        }

        /// <summary>
        /// Numbers the results from 1, so the first result gets the plain locator value and later
        /// ones pass their position.
        /// </summary>
        private void TrackElement(IEnumerable<WebElement> values, ElementRequest request)
        {
            int i = 1;
            foreach (var value in values)
            {
                this.TrackElement(value, request, i);
                i++;
            }
        }

        private void TrackElement(WebElement value, ElementRequest request, int index)
        {
            // Without a session or an id map, tracking is skipped silently and the lookup result
            // is still returned.
            if (this.Session == null || this.Session.ElementIds == null)
            {
                return;
            }

            string alias = request.Value;
            // For example, value "Item" at index 3 becomes "Item(# 3)", while indexes 0 and 1
            // leave it as "Item".
            if (index > 1)
            {
                alias += $"(# {index})";
            }

            // The id maps to request.Value. A repeated lookup that returns the same id overwrites
            // the earlier entry instead of failing on a duplicate key.
            if (!this.Session.ElementIds.ContainsKey(value.Element))
            {
                this.Session.ElementIds.Add(value.Element, request.Value);
            }
            else
            {
                this.Session.ElementIds[value.Element] = request.Value;
            }
        }

        /// <summary>
        /// Builds the NoSuchElement error for ElementWithWait, describing the request through its
        /// string form.
        /// </summary>
        private WebDriverException GenerateNotFoundException(ElementRequest request)
        {
            string message = null;

            // With no implicit wait the message leaves out the timeout. With 2000 ms it ends
            // "within the timeout of 2000 milliseconds."
            if (this.Session.Timeouts.ImplicitWaitTimeout.TotalMilliseconds == 0)
            {
                message = $"Could not find the element {request}.";
            }
            else
            {
                message = $"Could not find the element {request} within the timeout of {this.Session.Timeouts.ImplicitWaitTimeout.TotalMilliseconds} milliseconds.";
            }

            return new WebDriverException(WebDriverError.NoSuchElement, message);
        }
    }
}
