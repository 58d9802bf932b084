namespace Dalrilor.WebDriver.Controllers
{
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.Performance;
    using Dalrilor.Runtime.TestExecution;
    using Dalrilor.Vnc;
    using Dalrilor.WebDriver.Interpreters;
    using Dalrilor.WebDriver.Models;
    using Dalrilor.WebDriver.State;
    using Dalrilor.WebDriver.Strategies;

    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrilor.Runtime.Exceptions;
    using Microsoft.AspNetCore.Http;
    using System.Net.WebSockets;
    using Dalrilor.Common.Licensing;
    using Dalrilor.Common;

    /// <summary>
    /// Represents a controller for handling requests related to windows.
    /// </summary>
    [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
    public class WindowController : WebDriverController
    {
        /// <summary>
        /// The name of the native window.
        /// </summary>
        private const string NativeWindowName = "native";

        /// <summary>
        /// The name of the device window.
        /// </summary>
        private const string DeviceWindowName = "device";

        /// <summary>
        /// widgetClassFactory is not null-checked, unlike the other dependencies.
        /// </summary>
        private ISessionFactory sessionFactory;

        private StrategyFactory strategyFactory;

        private LicenseInformation license;

        private WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowController"/> class.
        /// </summary>
        /// <param name="sessionFactory">
        /// The session factory.
        /// </param>
        /// <param name="license">
        /// Provides access to the Dalrilor license.
        /// </param>
        /// <param name="strategyFactory">
        /// Represents a class which is used to find UI elements.
        /// </param>
        /// <param name="widgetClassFactory">
        /// Returns a list of known widget types.
        /// </param>
        public WindowController(ISessionFactory sessionFactory, LicenseInformation license, StrategyFactory strategyFactory, WidgetClassFactory widgetClassFactory)
        {
            if (sessionFactory == null)
            {
                throw new ArgumentNullException(nameof(sessionFactory));
            }

            if (strategyFactory == null)
            {
                throw new ArgumentNullException(nameof(strategyFactory));
            }

            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            this.strategyFactory = strategyFactory;
            this.sessionFactory = sessionFactory;
            this.license = license;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Gets a list of available window handles.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which returns the available window handles.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/window_handles")]
        [Route("wd/hub/session/{sessionId}/window/handles")]
        [HttpGet]
        public async Task<IEnumerable<string>> GetWindowHandles(CancellationToken cancellationToken)
        {
            // The orchestrator is awaited for each call, since it is obtained asynchronously from
            // the session.
            var orchestrator = await this.Session.GetOrchestrator().ConfigureAwait(false);

            // NativePlayer may be null, in which case no driver is passed to the orchestrator.
            List<string> windowHandles = await orchestrator.GetWindowHandles(
                this.Session.ApplicationDetails,
                this.Session.NativePlayer?.Driver,
                cancellationToken).ConfigureAwait(false);

            return windowHandles;
        }

        /// <summary>
        /// Gets information about the window size.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which retrieves the information about the window size.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/window/size")]
        [Route("wd/hub/session/{sessionId}/window/rect")]
        [HttpGet]
        public async Task<WindowSize> GetWindowSize(CancellationToken cancellationToken)
        {
            var size = await this.Session.Interpreter.GetWindowSize(cancellationToken).ConfigureAwait(false);

            // A null size from the interpreter falls back to the device viewport, so callers
            // always get a rectangle.
            if (size == null)
            {
                var viewPort = this.Session.Device.ViewPort;
                return new WindowSize()
                {
                    Width = viewPort.Width,
                    Height = viewPort.Height,
                    X = viewPort.X,
                    Y = viewPort.Y
                };
            }

            return size;
        }

        /// <summary>
        /// Gets the current window handle.
        /// </summary>
        /// <returns>
        /// The window handle.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/window_handle")]
        [Route("wd/hub/session/{sessionId}/window")]
        [HttpGet]
        public string GetWindowHandle()
        {
            // A session that never switched windows reports the native window.
            if (this.Session.WindowName != null)
            {
                return this.Session.WindowName;
            }

            return NativeWindowName;
        }

        /// <summary>
        /// Gets the performance data of the current session.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which returns the performance metrics.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/dalrilor/performance")]
        [HttpGet]
        public async Task<IList<PerformanceMetric>> GetPerfomanceData(CancellationToken cancellationToken)
        {
            var performanceData = await this.Session.Interpreter.GetPerfomanceData(cancellationToken).ConfigureAwait(false);
            return performanceData;
        }

        /// <summary>
        /// Closes the current window.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which closes the current window.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/window")]
        [HttpDelete]
        public async Task CloseWindow(CancellationToken cancellationToken)
        {
            string windowName = this.GetWindowHandle();

            // Closing the native window deletes the whole session, not just one window.
            if (IsNativeWindow(windowName))
            {
                await this.sessionFactory.Delete(this.Session, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Close the window
                var driver = this.Session.Player?.Driver as IBrowserAutomationDriver;
                if (driver != null)
                {
                    await driver.Close().ConfigureAwait(false);

                    // After a browser window closes, the session returns to the native interpreter
                    // and player, so later commands go to the app.
                    this.Session.Interpreter = this.Session.NativeInterpreter;
                    this.Session.Player = this.Session.NativePlayer;
                    this.Session.WindowName = NativeWindowName;
                }
                else
                {
                    // Only a browser driver can close a single window; the device window and other
                    // drivers end here.
                    throw new WebDriverException(Primitives.WebDriverError.UnsupportedOperation, "Only native or browser handles can be closed.");
                }
            }
        }

        /// <summary>
        /// Switches to a specific window.
        /// </summary>
        /// <param name="request">
        /// A <see cref="SetWindowHandleRequest" /> object which specifies the name of the window.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which asynchronously executes the driver.
        /// </returns>
        [Route("wd/hub/session/{sessionId}/window")]
        [HttpPost]
        public async Task SetWindowHandle([FromBody]SetWindowHandleRequest request, CancellationToken cancellationToken)
        {
            SetWindowHandleRequest.EnsureValid(request, nameof(request));

            var windows = await this.GetWindowHandles(cancellationToken).ConfigureAwait(false);
            // Handle takes precedence over Name when both are given.
            string targetWindow = request.Handle != null ? request.Handle : request.Name;

            // The name must be one of the orchestrator's handles, matched ignoring case, so
            // "Native" also selects the native window.
            if (!windows.Contains(targetWindow, StringComparer.OrdinalIgnoreCase))
            {
                throw new WebDriverException(Primitives.WebDriverError.NoSuchWindow);
            }

            // The browser driver is disposed before the license check, so a switch refused for
            // licensing still leaves the previous browser driver released.
            if (this.Session.WindowName != null)
            {
                // Release the driver of a browser window
                IAutomationDriver driver = this.Session.Player?.Driver;
                if (driver is IBrowserAutomationDriver && driver is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                this.Session.WindowName = null;
            }

            var orchestrator = await this.Session.GetOrchestrator().ConfigureAwait(false);
            var license = this.license.Current;
            // A missing license blocks every switch; other targets, including browser windows,
            // need no specific flag here.
            if (license == null || (IsNativeWindow(targetWindow) && (license.SupportedApplicationTypes & ApplicationType.Native) != ApplicationType.Native)
                || (IsDeviceWindow(targetWindow) && (license.SupportedApplicationTypes & ApplicationType.Device) != ApplicationType.Device))
            {
                throw new LicenseException("Your license does not allow you to switch to this window.");
            }

            // Dispose the WebDriverInterpreter of a browser window, unless the native interpreter
            // is a WebDriverInterpreter itself
            if (this.Session.Interpreter is WebDriverInterpreter && !(this.Session.NativeInterpreter is WebDriverInterpreter))
            {
                // Dispose the old WebDriverInterpreter
                ((WebDriverInterpreter)this.Session.Interpreter).Dispose();
            }

            if (IsNativeWindow(targetWindow))
            {
                this.Session.Interpreter = this.Session.NativeInterpreter;
                this.Session.Player = this.Session.NativePlayer;
                this.Session.WindowName = NativeWindowName;
            }
            else if (IsDeviceWindow(targetWindow))
            {
                var device = this.Session.Device;
                var endpoint = await this.Session.DeviceProvider.GetDeviceAutomationEndPoint(device, cancellationToken).ConfigureAwait(false);
                // The device window is driven through a Selenium endpoint from the device provider
                // and has no Player.
                this.Session.Interpreter = new Interpreters.Interpreters.SeleniumInterpreter(endpoint, device.Configuration.OperatingSystem);
                this.Session.Player = null;
                this.Session.WindowName = DeviceWindowName;
            }
            else
            {
                // User switched to another browser window, or hosted webview.
                var driver = await orchestrator.SwitchWindow(this.Session.ApplicationDetails, this.Session.NativePlayer?.Driver, targetWindow, cancellationToken).ConfigureAwait(false);

                // Only browser drivers are handled.
                if (driver is IBrowserAutomationDriver)
                {
                    // Create a new player (because that is normally done at session creation)
                    var player = new Player(this.Session.Device, driver, (this.Session.Player ?? this.Session.NativePlayer)?.DeviceProviderFactory);

                    this.Session.Interpreter = new WebDriverInterpreter(player, this.strategyFactory, this.widgetClassFactory);
                    this.Session.Player = player;
                }
            }

            // This overwrites the names set in the branches above with the requested spelling, so
            // the stored name can differ in case from the constants.
            this.Session.WindowName = targetWindow;
        }

        /// <summary>
        /// Determines whether the window represents the native window.
        /// </summary>
        /// <param name="windowName">
        /// The name of the window.
        /// </param>
        /// <returns>
        /// A value indicating whether the window is the native window.
        /// </returns>
        private static bool IsNativeWindow(string windowName)
        {
            // Comparison ignores case to match the handle check in SetWindowHandle.
            return string.Equals(NativeWindowName, windowName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the window represents the device window.
        /// </summary>
        /// <param name="windowName">
        /// The name of the window.
        /// </param>
        /// <returns>
        /// A value indicating whether the window is the device window.
        /// </returns>
        private static bool IsDeviceWindow(string windowName)
        {
            return string.Equals(DeviceWindowName, windowName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
