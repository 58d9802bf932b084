namespace Dalrilor.WebDriver.Interpreters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Primitives;
    using Dalrilor.WebDriver.Interpreters;
    using Dalrilor.WebDriver.Models;
    using Dalrilor.WebDriver.Strategies;
    using Runtime;
    using Runtime.TestExecution;
    using ValueRequest = Dalrilor.WebDriver.Models.ValueRequest;

    /// <summary>
    /// Provides an implementation of the <see cref="IInterpreter"/> which allows
    /// communication with a web driver (such as Selenium).
    /// </summary>
    public class WebDriverInterpreter : AutomationDriverInterpreter
    {
        /// <summary>
        /// The player's driver must implement IBrowserAutomationDriver; every command here reaches
        /// the driver through BrowserDriver, so the check is made once at construction instead of
        /// on each call.
        /// </summary>
        public WebDriverInterpreter(Player player, StrategyFactory strategyFactory, WidgetClassFactory widgetClassFactory)
            : base(player, strategyFactory, widgetClassFactory)
        {
            // An "is" test on a null driver is false, so a player without a driver is rejected by
            // this same branch.
            if (!(player.Driver is IBrowserAutomationDriver))
            {
                throw new ArgumentOutOfRangeException(nameof(player));
            }
        }

        /// <summary>
        /// Given the constructor check, this cast yields the driver for as long as Driver still
        /// refers to the object the player supplied.
        /// </summary>
        public IBrowserAutomationDriver BrowserDriver => this.Driver as IBrowserAutomationDriver;

        /// <summary>
        /// Reloads the current page.
        /// </summary>
        /// <param name="ignoreCache">If <code>true</code>, reload the page and ignore cached state.</param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns when the current page is reloaded.
        /// </returns>
        public override async Task Reload(bool ignoreCache, CancellationToken cancellationToken)
        {
            await this.BrowserDriver.Reload(ignoreCache, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the URL of the current page.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns the URL of the current page.
        /// </returns>
        public override Task<string> GetUrl(CancellationToken cancellationToken) => Task.FromResult(this.BrowserDriver.Url?.ToString());

        /// <summary>
        /// Clicks a specific element.
        /// </summary>
        /// <param name="elementId">
        /// The ID of the specific element.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task Click(string elementId, CancellationToken cancellationToken) => this.BrowserDriver.Click(elementId, cancellationToken);

        /// <summary>
        /// Navigates to a specific URL.
        /// </summary>
        /// <param name="url">
        /// The URL to navigate to.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task NavigateTo(string url, CancellationToken cancellationToken) => this.BrowserDriver.NavigateTo(new Uri(url), cancellationToken);

        /// <summary>
        /// Finds a single element.
        /// </summary>
        /// <param name="request">
        /// An <see cref="ElementRequest"/> which describes the element to find.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns the located element.
        /// </returns>
        public override async Task<WebElement> Element(ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));

            var elements = await this.Find(request, cancellationToken).ConfigureAwait(false);
            // With no matches the sequence is empty and null is returned, not an exception, so
            // callers must handle a missing element themselves.
            return elements.FirstOrDefault();
        }

        /// <summary>
        /// Finds all elements matching a specific criterion.
        /// </summary>
        /// <param name="request">
        /// An <see cref="ElementRequest"/> which describes the element to find.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns the located element.
        /// </returns>
        public override Task<IEnumerable<WebElement>> Elements(ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));
            return this.Find(request, cancellationToken);
        }

        /// <summary>
        /// Flicks the element.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task Flick(FlickRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Each of these nullable values is read with .Value, so a request missing any
            // coordinate, offset or speed throws InvalidOperationException instead of sending a
            // partial flick.
            return this.BrowserDriver.Flick(
                request.XCoordinate.Value,
                request.XOffset.Value,
                request.YCoordinate.Value,
                request.YOffset.Value,
                request.Speed.Value,
                cancellationToken);
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether or not a specific element is displaying.
        /// </summary>
        /// <param name="elementId">
        /// The ID of the element of interest.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which return a <see cref="bool"/> indicating if the element is displayed.
        /// </returns>
        public override Task<bool> GetDisplayed(string elementId, CancellationToken cancellationToken) => this.BrowserDriver.GetDisplayed(elementId, cancellationToken);

        /// <summary>
        /// Returns the current source of the browser.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns the current source of the browser.
        /// </returns>
        public override async Task<object> GetSource(CancellationToken cancellationToken) => await this.BrowserDriver.GetSource(cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// Sends text to an element.
        /// </summary>
        /// <param name="request">
        /// A <see cref="ValueRequest"/> which contains the text to send.
        /// </param>
        /// <param name="elementId">
        /// The ID of the element of interest.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task SetValue(string elementId, ValueRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The characters of Value are copied into an array before the call; a null Value fails
            // here, after the null check on the request itself.
            return this.BrowserDriver.SetValue(elementId, request.Value.ToArray(), cancellationToken);
        }

        /// <summary>
        /// Returns the text of an element.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which return a <see cref="string"/> with the text of the element.
        /// </returns>
        public override Task<string> GetText(string elementId, CancellationToken cancellationToken) => this.BrowserDriver.GetText(elementId, cancellationToken);

        /// <summary>
        /// Submits a specific element.
        /// </summary>
        /// <param name="elementId">
        /// The ID of the specific element.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task Submit(string elementId, CancellationToken cancellationToken) => this.BrowserDriver.Submit(elementId, cancellationToken);

        /// <summary>
        /// Clicks a specific coordinate.
        /// </summary>
        /// <param name="request">
        /// The location to click.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which verifies successfull completion of the operation.
        /// </returns>
        public override Task Click(ClickByCoordinateRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return this.BrowserDriver.Click(request.X, request.Y, cancellationToken);
        }

        /// <inheritdoc/>
        public override void Dispose() => this.BrowserDriver.Dispose();

        /// <summary>
        /// EnsureValid runs again here even though both public callers check first, so any new
        /// caller of Find gets the same validation.
        /// </summary>
        private async Task<IEnumerable<WebElement>> Find(ElementRequest request, CancellationToken cancellationToken)
        {
            ElementRequest.EnsureValid(request, nameof(request));
            IEnumerable<IWidgetInformation> elements;

            // Only CSS and XPath go to the driver unchanged. The other listed strategies are first
            // rewritten as XPath, so the driver only ever sees the "css" or "xpath" form.
            switch (request.Using)
            {
                case LocatorStrategy.CssSelector:
                    elements = await this.BrowserDriver.Find(request.Value, "css", cancellationToken).ConfigureAwait(false);
                    break;

                case LocatorStrategy.XPath:
                    elements = await this.BrowserDriver.Find(request.Value, "xpath", cancellationToken).ConfigureAwait(false);
                    break;

                case LocatorStrategy.ClassName:
                case LocatorStrategy.Id:
                case LocatorStrategy.LinkText:
                    // The factory's strategy for the requested locator turns the raw value into an
                    // equivalent XPath expression before it is handed to the driver.
                    var xpath = this.StrategyFactory.GetStrategy(request.Using).ToXPath(request.Value);
                    elements = await this.BrowserDriver.Find(xpath, "xpath", cancellationToken).ConfigureAwait(false);
                    break;

                default:
                    // Strategies outside the cases above are refused here rather than passed on to
                    // the driver under an unrecognised name.
                    throw new NotSupportedException($"The {request.Using} strategy is not supported");
            }

            // Select is lazy, so each ToWebElement conversion runs when the caller enumerates the
            // result, and again on every further enumeration.
            return elements.Select(e => e.ToWebElement());
        }
    }
}
