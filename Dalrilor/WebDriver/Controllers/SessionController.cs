/*
 * Serves the WebDriver-style HTTP endpoints for one device test session under wd/hub: creating,
 * finding, reusing and deleting sessions, and forwarding per-session commands. Commands include
 * navigation, keys, alerts, timeouts, orientation, map queries, location and recording. Most
 * action handlers take the current Session from the base controller and call its Interpreter, its
 * Player driver or its device provider. Actions that change the device are wrapped in the session
 * logger's LogAction, together with a message and a screenshot delegate. CreateSession is the only
 * handler that assigns this.Session. It checks the device, the app and the license before it
 * either reuses a compatible session or builds a new one through the session factory. Recording
 * keeps a server-sent event stream open, and StartRecording turns each recorder action into JSON
 * through ToCommandData and sends it to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.WebDriver.Logger;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// Every collaborator comes in through the constructor and is checked for null before any is
    /// stored, so the handlers below can use the fields without checking them.
    /// </summary>
    public class SessionController : WebDriverController
    {
        /// <summary>
        /// Controller-level test logger. CreateSession, DismissKeyboard and ReportStatus use it,
        /// while most other handlers log through this.Session.Logger.
        /// </summary>
        private ITestLogger logger;
        /// <summary>
        /// Owns the live sessions. CreateSession creates sessions through it, DeleteSession removes
        /// them, and GetSessions and FindCompatibleSession read its Sessions dictionary.
        /// </summary>
        private ISessionFactory sessionFactory;
        /// <summary>
        /// Resolves devices from capability IDs in CreateSession, and resolves the device provider
        /// for the Screenshot and SetLocation handlers.
        /// </summary>
        private IDeviceProviderFactory deviceProviderFactory;
        private IApplicationStore applicationStore;
        /// <summary>
        /// Its Current value is the active license, which CreateSession checks against the
        /// requested application type.
        /// </summary>
        private LicenseInformation license;
        /// <summary>
        /// Passed to ToSourceElement when recorded widgets are turned into source elements in
        /// ToCommandData.
        /// </summary>
        WidgetClassFactory widgetClassFactory;
        public SessionController(
            ITestLogger logger,
            ISessionFactory sessionFactory,
            IDeviceProviderFactory deviceProviderFactory,
            IApplicationStore applicationStore,
            LicenseInformation license,
            WidgetClassFactory widgetClassFactory)
        {
            // Each guard throws ArgumentNullException naming the missing parameter, so a bad
            // container registration fails when the controller is built rather than at the first
            // request.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (sessionFactory == null)
            {
                throw new ArgumentNullException(nameof(sessionFactory));
            }

            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            if (applicationStore == null)
            {
                throw new ArgumentNullException(nameof(applicationStore));
            }

            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            this.logger = logger;
            this.sessionFactory = sessionFactory;
            this.deviceProviderFactory = deviceProviderFactory;
            this.applicationStore = applicationStore;
            this.license = license;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Keeps the HTTP response open as a server-sent event stream for as long as the request
        /// lives, and pushes recorded actions to the caller.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/dalrilor/record")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task Record(CancellationToken cancellationToken)
        {
            var response = this.HttpContext.Response;
            // The event-stream content type is set before StartRecording sends its first event, so
            // the header goes out with the stream.
            response.Headers.Add("Content-Type", "text/event-stream");

            // StartRecording registers a new client with the session recorder and sends the
            // NewSessionAction event, which causes the recorder to be created if the session has
            // none yet.
            var client = await this.StartRecording(cancellationToken).ConfigureAwait(false);

            // A CancellationToken's WaitHandle is signalled when the token is cancelled, so this
            // await holds the request open until the token, normally the request-aborted token,
            // fires.
            await cancellationToken.WaitHandle.WaitOneAsync(cancellationToken).ConfigureAwait(false);
            // Unregisters this request's client from the recorder after the wait ends, so later
            // actions are no longer sent to a closed stream.
            await this.Session.Recorder.ReleaseRecorderClient(client).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/refresh")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task Reload([FromBody] ReloadRequest request, CancellationToken cancellationToken)
        {
            // A missing or unreadable body binds to null and is rejected here, before the
            // interpreter is called.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // IgnoreCache is passed straight through to the interpreter's Reload.
            await this.Session.Interpreter.Reload(request.IgnoreCache, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session")]
        [HttpPost]
        public async Task<Capabilities> CreateSession(
            [FromBody] CreateSessionRequest request)
        {
            // At least one of the two capability sets must be present. When both are sent,
            // DesiredCapabilities wins, so RequiredCapabilities is used only as a fallback.
            if (request == null || (request.DesiredCapabilities == null && request.RequiredCapabilities == null))
            {
                throw new InvalidOperationException("The request must include a desiredCapabilities or a requiredCapabilities element");
            }

            var desiredCapabilities = (request.DesiredCapabilities == null) ? request.RequiredCapabilities : request.DesiredCapabilities;

            var deviceId = desiredCapabilities.DeviceId;
            var providerId = desiredCapabilities.ProviderId;
            var appId = desiredCapabilities.AppId;
            var appVersion = desiredCapabilities.AppVersion;

            // With no provider ID, or Guid.Empty, the device is found by its unique ID across all
            // providers; otherwise the lookup is scoped to that provider. For example, ProviderId
            // null and DeviceId "X" calls GetDeviceByUniqueId("X").
            IDevice device = (providerId == null || providerId == Guid.Empty) ?
                this.deviceProviderFactory.GetDeviceByUniqueId(deviceId) :
                this.deviceProviderFactory.GetDevice(providerId.Value, deviceId);

            if (device is null)
            {
                throw new InvalidOperationException($"There is no device with ID {deviceId} for device provider {providerId}. To get a list of devices and providers, issue a GET /wd/hub/dalrilor/device request.");
            }

            App app = null;

            // The app store is queried only when an AppId was requested, using the device's
            // operating system and the optional version. Without an AppId, app stays null.
            if (appId != null)
            {
                app = await this.applicationStore.GetAppAsync(device.Configuration.OperatingSystem, appId, appVersion).ConfigureAwait(false);
            }

            var activeLicense = this.license.Current;

            // With no current license, the request is allowed only while a grace period applies;
            // otherwise it is refused with a LicenseException.
            if (activeLicense == null)
            {
                var licenseInformation = new LicenseInformation(activeLicense);

                if (!licenseInformation.InGracePeriod())
                {
                    throw new LicenseException($"Your license does not allow you to run {desiredCapabilities.ApplicationType} applications.");
                }
            }
            else
            {
                // Bitwise AND keeps only the requested bits that the license supports, so all
                // requested bits must be licensed. For example, a license for Web|Native asking
                // for Native gives Native == Native and passes.
                if ((activeLicense.SupportedApplicationTypes & desiredCapabilities.ApplicationType) != desiredCapabilities.ApplicationType)
                {
                    throw new LicenseException($"Your license does not allow you to run {desiredCapabilities.ApplicationType} applications.");
                }
            }

            // Native sessions need an app from the store. The error text changes depending on
            // whether a version narrowed the search, which helps the caller tell a missing app
            // from a missing version.
            if (desiredCapabilities.ApplicationType == ApplicationType.Native && app == null)
            {
                if (appVersion == null)
                {
                    throw new InvalidOperationException("There is no app with ID " + appId + ". Try to specify a version number or add a new app to the application store. To list all available apps, issue a GET /wd/hub/dalrilor/app. To add an app, issue a POST /wd/hub/dalrilor/app request.");
                }

                throw new InvalidOperationException("There is no app with ID " + appId + " and version " + appVersion + ". To list all available apps, issue a GET /wd/hub/dalrilor/app. To add an app, issue a POST /wd/hub/dalrilor/app request.");
            }

            // When reuse is requested and a running, creating or deploying session has compatible
            // capabilities, that session is bound to this request and its own capabilities are
            // returned, and no new session is created.
            if (desiredCapabilities.ReuseExistingSession && this.FindCompatibleSession(desiredCapabilities) != null)
            {
                var existingSession = this.FindCompatibleSession(desiredCapabilities);
                this.Session = existingSession;

                return existingSession.Capabilities;
            }

            // A fresh session ID is made before logging starts, so the logger's integer handle
            // from SessionCreating can be linked to it, and a failed creation below can still be
            // logged against this ID.
            var sessionId = Guid.NewGuid();

            int sessionGuid = this.logger.SessionCreating(app, device);
            this.logger.AddSessionGuid(sessionGuid, sessionId);

            try
            {
                var session = this.sessionFactory.Create(device, sessionId, desiredCapabilities.ApplicationType);
                // The requested capabilities and the resolved device are stored on the new
                // session, so GetSession, reuse checks and device-level handlers can read them
                // later.
                session.Capabilities = desiredCapabilities;
                session.Device = device;

                // Starts session startup in the background. The handler returns as soon as the
                // session object exists unless WaitForReady is set, so callers that skip it may
                // have to poll isReady.
                var backgroundTask = this.sessionFactory.StartSessionBackgroundTask(session);

                if (desiredCapabilities.WaitForReady)
                {
                    // Wait for the session to start if requested.
                    await backgroundTask.ConfigureAwait(false);
                }

                // Assigned only after creation and the optional wait succeed, so a failure leaves
                // no session bound to this request.
                this.Session = session;

                return session.Capabilities;
            }
            catch (Exception ex)
            {
                // Any failure in creation or startup is logged against the new session ID and then
                // rethrown with "throw;", which keeps the original stack trace.
                this.logger.SessionRuntimeException(sessionId, ex);

                throw;
            }
        }


        [Route("wd/hub/session/{sessionId}/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpDelete]
        public async Task DeleteSession(CancellationToken cancellationToken)
        {
            // The screenshot is started only when the logger supports screenshots. Otherwise null
            // is passed, and no capture is attempted for a logger that would ignore it.
            Task<byte[]> screenshot = null;

            if (this.Session.Logger.SupportsScreenshots)
            {
                screenshot = this.Session.Screenshot();
            }

            // The removal message and screenshot are logged before the session is deleted, while
            // the device is still reachable.
            await this.Session.Logger.LogMessage(this.Session.Id, "Removing session", screenshot).ConfigureAwait(false);

            await this.sessionFactory.Delete(this.Session, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/appium/device/open_notifications")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task OpenNotifications(CancellationToken cancellationToken)
        {
            await this.Session.Interpreter.OpenNotifications(cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/zoom/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<double> GetMapZoom(CancellationToken cancellationToken)
        {
            // Map handlers go through the player's driver rather than the interpreter, and the
            // zoom value is returned as it comes from the driver.
            var zoom = await this.Player.Driver.GetMapZoom(cancellationToken).ConfigureAwait(false);

            return zoom;
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/zoom/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task SetMapZoom([FromBody] double level, CancellationToken cancellationToken)
        {
            // The zoom level is read from the raw JSON body as a double.
            await this.Player.Driver.SetMapZoom(level, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/center/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task SetMapCenter([FromBody] GeoLocation center, CancellationToken cancellationToken)
        {
            // The centre is a GeoLocation from the body and is passed to the driver without
            // checks.
            await this.Session.Player.Driver.SetMapCenter(center, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/center/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public Task<GeoLocation> GetMapCenter(CancellationToken cancellationToken)
        {
            return this.Session.Player.Driver.GetMapCenter(cancellationToken);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/markers/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<GoogleMapMarker[]> GetMapMarkers(CancellationToken cancellationToken)
        {
            // Markers come back from the driver as an array and are serialized as they are.
            var markers = await this.Player.Driver.GetMapMarkers(cancellationToken).ConfigureAwait(false);

            return markers;
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/map/bounds/")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<GeoMapBounds> GetMapBounds(CancellationToken cancellationToken)
        {
            // Bounds come from the driver and are returned without change.
            var bounds = await this.Player.Driver.GetMapBounds(cancellationToken).ConfigureAwait(false);

            return bounds;
        }


        [Route("wd/hub/sessions")]
        [HttpGet]
        public IEnumerable<Session> GetSessions()
        {
            // Returns every session the factory holds, whatever its status, including ones still
            // being created.
            return this.sessionFactory.Sessions.Values;
        }

        [Route("wd/hub/session/{sessionId}")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpGet]
        public Capabilities GetSession()
        {
            // Returns the capabilities stored on the session when it was created or reused.
            return this.Session.Capabilities;
        }

        [Route("wd/hub/session/{sessionId}/endPoints")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpGet]
        public object GetSessionEndPoints()
        {
            // The "as" cast yields null when EndPoints is missing or of another type, and the
            // handler then returns null.
            var endPoints = this.Session.ApplicationDetails.EndPoints as EndPointDetails;

            if (endPoints == null)
            {
                return null;
            }

            var endPointData = new Dictionary<string, string>();

            // Each key and value is turned into text with ToString, which gives a flat
            // string-to-string map for the JSON reply.
            foreach (var kvp in endPoints)
            {
                endPointData.Add(kvp.Key.ToString(), kvp.Value.ToString());
            }

            return endPointData;
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/isReady")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpGet]
        public bool IsReady()
        {
            // If we get here, it means that the session exists.

            var isStarted = this.Session.Status == SessionStatus.Running;
            // Only the Running status counts as ready, so a session that is still Creating or
            // Deploying reports false.
            return isStarted;
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/status")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpGet]
        public Session Status()
        {
            // Returns the whole Session object, so the reply holds whatever the serializer writes
            // for Session.
            return this.Session;
        }

        [Route("wd/hub/session/{sessionId}/back")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task Back(CancellationToken cancellationToken)
        {
            // The delegates are handed to LogAction, which decides when to run the back navigation
            // and the screenshot.
            return this.Session.Logger.LogAction(() => this.Session.Interpreter.Back(cancellationToken), this.Session.Id, "Going back", () => this.Session.Screenshot());
        }

        /// <summary>
        /// One handler serves both the execute route and the execute/sync route.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/execute")]
        [Route("wd/hub/session/{sessionId}/execute/sync")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task<object> ExecuteSync([FromBody] ExecuteRequest executeRequest, CancellationToken cancellationToken)
        {
            // A null body is rejected with ArgumentOutOfRangeException here, unlike the
            // ArgumentNullException used by the other handlers.
            if (executeRequest == null)
            {
                throw new ArgumentOutOfRangeException(nameof(executeRequest));
            }

            // Both the script run and the screenshot are started here, when the arguments are
            // evaluated, before LogFunction receives them, because they are passed as tasks rather
            // than as delegates.
            return this.Session.Logger.LogFunction(
                this.Session.Interpreter.Execute(executeRequest, cancellationToken),
                this.Session.Id,
                "Running the script " + executeRequest.Script,
                this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/url")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task NavigateTo([FromBody] UrlRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The URL is passed through unchanged, and the interpreter handles navigation.
            await this.Session.Interpreter.NavigateTo(request.Url, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/url")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<string> GetUrl(CancellationToken cancellationToken)
        {
            // Returns the current URL as the interpreter reports it.
            return await this.Session.Interpreter.GetUrl(cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/orientation")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<ScreenOrientation> GetOrientation(CancellationToken cancellationToken)
        {
            // The driver's orientation value is cast to this layer's ScreenOrientation enum.
            return (ScreenOrientation)await this.Player.Driver.GetOrientation(cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/orientation")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task SetOrientation([FromBody] SetOrientationRequest request, CancellationToken cancellationToken)
        {
            // The request is checked before the log message is built, because that message reads
            // request.Orientation.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return this.Session.Logger.LogAction(
                () => this.SetOrientationInner(request, cancellationToken),
                this.Session.Id,
                $"Changing the device orientation to {request.Orientation}",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// Sets the three rotation angles: Alpha, Beta and Gamma.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/deviceOrientation")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task SetDeviceOrientation([FromBody] SetDeviceOrientationRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            Task DeviceAction()
            {
                // Only drivers that implement IBrowserAutomationDriver can set device orientation.
                // The type check runs inside the delegate, so a NotSupportedException is thrown
                // only when LogAction invokes it.
                if (!(this.Player.Driver is IBrowserAutomationDriver driver))
                {
                    throw new NotSupportedException();
                }

                return driver.SetDeviceOrientation(request.Alpha, request.Beta, request.Gamma, cancellationToken);
            }

            return this.Session.Logger.LogAction(
                DeviceAction,
                this.Session.Id,
                $"Changing the device orientation to ({request.Alpha}, {request.Beta}, {request.Gamma})",
                () => this.Session.Screenshot());
        }


        [Route("wd/hub/session/{sessionId}/deviceOrientation")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpDelete]
        public Task ClearDeviceOrientation(CancellationToken cancellationToken)
        {
            // Same driver check as SetDeviceOrientation. Other drivers get NotSupportedException
            // when the logged action runs.
            Task DeviceAction()
            {
                if (!(this.Player.Driver is IBrowserAutomationDriver driver))
                {
                    throw new NotSupportedException();
                }

                return driver.ClearDeviceOrientation(cancellationToken);
            }

            return this.Session.Logger.LogAction(
                DeviceAction,
                this.Session.Id,
                "Clearing the device orientation.",
                () => this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/source")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public Task<object> GetSource(CancellationToken cancellationToken)
        {
            // The page or app source is returned as the interpreter's object, without changes.
            return this.Session.Interpreter.GetSource(cancellationToken);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/appId")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public Task<string> GetAppId(CancellationToken cancellationToken)
        {
            // Asks the session's device provider which app is in the foreground on the session's
            // device.
            return this.Session.DeviceProvider.GetRunningAppId(this.Session.Device, cancellationToken);
        }

        [Route("wd/hub/session/{sessionId}/keys")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task Keys([FromBody] KeysRequest keys, CancellationToken cancellationToken)
        {
            // Both the body and its Value list must be present. Otherwise
            // InvalidOperationException is thrown, with no message.
            if (keys == null || keys.Value == null)
            {
                throw new InvalidOperationException();
            }

            // The key chunks are joined only for the log text; SendKeys receives the original
            // list. For example, ["ab","c"] is logged as "Typing text abc".
            await this.Session.Logger.LogAction(
                () => this.Session.Interpreter.SendKeys(keys.Value, cancellationToken),
                this.Session.Id,
                "Typing text " + this.FormatText(keys.Value),
                () => this.Session.Screenshot()).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/dismissKeyboard")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task DismissKeyboard(CancellationToken cancellationToken)
        {
            // Logs through the controller's injected logger rather than this.Session.Logger.
            return this.logger.LogAction(
                () => this.Session.Interpreter.DismissKeyboard(cancellationToken),
                this.Session.Id,
                "Dismissing the keyboard",
                () => this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/dalrilor/clear")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task ClearText(CancellationToken cancellationToken)
        {
            // Null is passed for the element argument of ClearText.
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.ClearText(null, cancellationToken),
                this.Session.Id,
                "Clearing the text on the currently selected element",
                () => this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/screenshot")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public string Screenshot()
        {
            // Takes the screenshot synchronously through the device provider and returns it as a
            // Base64 PNG string.
            IDeviceProvider provider = this.deviceProviderFactory.GetProvider(this.Session.Device, false);
            return provider.TakeScreenshotAsBase64PngString(this.Session.Device, false);
        }

        /// <summary>
        /// The two routes cover both URL forms of the dismiss-alert command.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/dismiss_alert")]
        [Route("wd/hub/session/{sessionId}/alert/dismiss")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task DismissAlert(CancellationToken cancellationToken)
        {
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.DismissAlert(cancellationToken),
                this.Session.Id,
                "Closing the current alert",
                () => this.Session.Screenshot());
        }

        /// <summary>
        /// The two routes cover both URL forms of the accept-alert command.
        /// </summary>
        [Route("wd/hub/session/{sessionId}/accept_alert")]
        [Route("wd/hub/session/{sessionId}/alert/accept")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task AcceptAlert(CancellationToken cancellationToken)
        {
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.AcceptAlert(cancellationToken),
                this.Session.Id,
                "Closing the current alert",
                () => this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/alert/click/{button}")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public Task ClickAlertButton(string button, CancellationToken cancellationToken)
        {
            // The button label comes from the URL segment and is passed to the interpreter as
            // given.
            return this.Session.Logger.LogAction(
                () => this.Session.Interpreter.ClickAlertButton(button, cancellationToken),
                this.Session.Id,
                $"Clicking the {button} alert button",
                () => this.Session.Screenshot());
        }

        [Route("wd/hub/session/{sessionId}/alert/buttons")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<IEnumerable<string>> GetAlertButtons(CancellationToken cancellationToken)
        {
            // Returns the alert's button labels as the interpreter reports them.
            return await this.Session.Interpreter.GetAlertButtons(cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionId}/alert/text")]
        [Route("wd/hub/session/{sessionId}/alert_text")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpGet]
        public async Task<string> GetAlertText(CancellationToken cancellationToken)
        {
            // The two routes cover both URL forms of the get-alert-text command.
            return await this.Session.Interpreter.GetAlertText(cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/timeouts")]
        [ServiceFilter(typeof(RequiresRunningSessionFilterAttribute))]
        [HttpPost]
        public async Task SetTimeout([FromBody] SetTimeoutRequest timeout, CancellationToken cancellationToken)
        {
            if (timeout == null)
            {
                throw new ArgumentNullException(nameof(timeout));
            }

            // The legacy fields are applied first; each is skipped when null, and a negative value
            // throws InvalidArgument.
            SetTimeout(timeout.Implicit, (t) => this.Session.Timeouts.ImplicitWaitTimeout = t);
            SetTimeout(timeout.PageLoad, (t) => this.Session.Timeouts.PageLoadTimeout = t);
            SetTimeout(timeout.Script, (t) => this.Session.Timeouts.ScriptTimeout = t);

            // If the request contains the W3C format,
            // apply those settings
            if (timeout.Type != null && timeout.Milliseconds != null && timeout.Milliseconds >= 0)
            {
                // The W3C type is matched without regard to case. Its millisecond value is both
                // stored on the session and copied into the matching legacy field, so the
                // interpreter sees it in the form it reads. For example, Type "implicit" with
                // Milliseconds 5000 gives a 5 s implicit wait and Implicit = 5000.
                if (string.Equals(timeout.Type, "script", StringComparison.OrdinalIgnoreCase))
                {
                    this.Session.Timeouts.ScriptTimeout = TimeSpan.FromMilliseconds(timeout.Milliseconds.Value);
                    timeout.Script = timeout.Milliseconds.HasValue ? (int)timeout.Milliseconds.Value : (int?)null;
                }
                else if (string.Equals(timeout.Type, "implicit", StringComparison.OrdinalIgnoreCase))
                {
                    this.Session.Timeouts.ImplicitWaitTimeout = TimeSpan.FromMilliseconds(timeout.Milliseconds.Value);
                    timeout.Implicit = timeout.Milliseconds.HasValue ? (int)timeout.Milliseconds.Value : (int?)null;
                }
                else if (string.Equals(timeout.Type, "page load", StringComparison.OrdinalIgnoreCase))
                {
                    this.Session.Timeouts.PageLoadTimeout = TimeSpan.FromMilliseconds(timeout.Milliseconds.Value);
                    timeout.PageLoad = timeout.Milliseconds.HasValue ? (int)timeout.Milliseconds.Value : (int?)null;
                }
            }


            // The request is forwarded after the W3C values have been copied into the legacy
            // fields.
            await this.Session.Interpreter.SetTimeout(timeout, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/timeouts/implicit_wait")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task SetImplicitWaitTimeout([FromBody] SetTimeoutRequest timeout, CancellationToken cancellationToken)
        {
            if (timeout == null)
            {
                throw new ArgumentNullException(nameof(timeout));
            }

            // A missing or negative value is rejected with the WebDriver InvalidArgument error,
            // and zero is accepted.
            if (!timeout.Milliseconds.HasValue || timeout.Milliseconds.Value < 0)
            {
                throw new WebDriverException(Primitives.WebDriverError.InvalidArgument);
            }

            // The value is stored on the session first, then sent to the interpreter as a new
            // request with only Implicit set.
            this.Session.Timeouts.ImplicitWaitTimeout = TimeSpan.FromMilliseconds(timeout.Milliseconds.Value);

            await this.Session.Interpreter.SetTimeout(new SetTimeoutRequest
            {
                Implicit = (int)timeout.Milliseconds.Value
            }, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/timeouts/wait_for_idle")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task SetWaitForIdleTimeout([FromBody] int timeout, CancellationToken cancellationToken)
        {
            // Zero is accepted, and only negative values are rejected.
            if (timeout < 0)
            {
                throw new ArgumentException($"A timeout value should be positive or zero.", nameof(timeout));
            }

            // Sent as a one-entry settings dictionary under the "waitForIdleTimeout" key, through
            // the same path as ApplySettings.
            var settings = new Dictionary<string, object>
            {
                ["waitForIdleTimeout"] = timeout
            };

            await this.Session.Interpreter.ApplySettings(settings, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/appium/settings")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task ApplySettings([FromBody] Dictionary<string, object> settings, CancellationToken cancellationToken)
        {
            // The settings dictionary goes to the interpreter unchanged once the null check
            // passes.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            await this.Session.Interpreter.ApplySettings(settings, cancellationToken).ConfigureAwait(false);
        }

        [Route("wd/hub/session/{sessionid}/timeouts")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpGet]
        public SessionTimeouts GetTimeouts()
        {
            // Returns the session's live timeouts object, which holds whatever the timeout
            // handlers last stored.
            return this.Session.Timeouts;
        }

        [Route("wd/hub/session/{sessionid}/timeouts/async_script")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public void SetAsyncSriptTimeout([FromBody] SetTimeoutRequest timeout)
        {
            if (timeout == null)
            {
                throw new ArgumentNullException(nameof(timeout));
            }

            // Same validation as the implicit-wait handler. The value is only stored on the
            // session and is not sent to the interpreter.
            if (!timeout.Milliseconds.HasValue || timeout.Milliseconds.Value < 0)
            {
                throw new WebDriverException(Primitives.WebDriverError.InvalidArgument);
            }

            this.Session.Timeouts.ScriptTimeout = TimeSpan.FromMilliseconds(timeout.Milliseconds.Value);
        }

        [Route("wd/hub/session/{sessionid}/report_status")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task<IActionResult> ReportStatus([FromBody] StatusReport message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Logged through the controller's logger with no screenshot, the current local time,
            // the report's Success flag and TimeSpan.MinValue.
            await this.logger.LogMessage(this.Session.Id, message.Message, null, message.Success, DateTime.Now, TimeSpan.MinValue, null).ConfigureAwait(false);
            return this.Ok();
        }

        [Route("wd/hub/session/{sessionId}/wda/homescreen")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task<IActionResult> GoToHomeScreen(CancellationToken cancellationToken)
        {
            // Asks the interpreter to return to the home screen, then replies 200 OK with no body.
            await this.Session.Interpreter.GoToHomeScreen(cancellationToken).ConfigureAwait(false);
            return this.Ok();
        }

        [Route("wd/hub/session/{sessionid}/location")]
        [ServiceFilter(typeof(RequiresValidSessionFilterAttribute))]
        [HttpPost]
        public async Task<IActionResult> SetLocation([FromBody] GeoLocation location, CancellationToken cancellationToken)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // The location is set at the device-provider level using only the latitude and
            // longitude.
            IDeviceProvider provider = this.deviceProviderFactory.GetProvider(this.Session.Device, false);
            await provider.SetLocation(this.Session.Device, location.Latitude, location.Longitude, cancellationToken).ConfigureAwait(false);
            return this.Ok();
        }

        /// <summary>
        /// Turns one recorder action into the JSON command sent over the event stream. Click and
        /// Tap become Click, and SetProperty on "Text" becomes EnterText. Other SetProperty
        /// actions, BackAction and all remaining actions each get their own payload shape.
        /// </summary>
        internal string ToCommandData(RecorderAction action)
        {
            var actionName = new ActionName(action.Action);

            // Tap and Click both map to the Click action. For example, Action "Tap" leads to the
            // SingleElementAction payload with ActionName.Click.
            if (action.Action == "Click" || action.Action == "Tap")
            {
                actionName = ActionName.Click;
            }
            else if (action.Action == "SetProperty" && action.ActionData.ContainsKey("PropertyName") && action.ActionData["PropertyName"].ToString() == "Text")
            {
                // Only a SetProperty whose PropertyName is "Text" becomes EnterText. For example,
                // PropertyName "Text" with PropertyValue "hi" gives an EnterTextAction with Text
                // "hi".
                actionName = ActionName.EnterText;
            }

            if (actionName == ActionName.EnterText)
            {
                // The direct string casts throw InvalidCastException if PropertyValue holds a
                // value that is not a string.
                var enterTextAction = new EnterTextAction
                {
                    Text = (string)action.ActionData["PropertyValue"],
                    Element = action.Widget.ToSourceElement(null, null, this.widgetClassFactory)
                };

                return JsonConvert.SerializeObject(enterTextAction);
            }

            // A SetProperty on any other property keeps its raw name, and its property name and
            // value are carried in the payload.
            if (actionName.Name == "SetProperty")
            {
                var setPropertyAction = new SetPropertyAction
                {
                    PropertyValue = (string)action.ActionData["PropertyValue"],
                    PropertyName = (string)action.ActionData["PropertyName"],
                    Element = action.Widget.ToSourceElement(null, null, this.widgetClassFactory)
                };

                return JsonConvert.SerializeObject(setPropertyAction);
            }

            // A back action has no target widget, so it becomes a SingleAction with
            // ActionName.Back and no element.
            if (actionName.Name == "BackAction")
            {
                var singleAction = new SingleAction
                {
                    ActionName = ActionName.Back
                };

                return JsonConvert.SerializeObject(singleAction);
            }

            // All other actions keep their name and raw ActionData, and target the widget turned
            // into a source element.
            var singleElementAction = new SingleElementAction
            {
                ActionName = actionName,
                Element = action.Widget.ToSourceElement(null, null, this.widgetClassFactory),
                ActionData = action.ActionData
            };

            return JsonConvert.SerializeObject(singleElementAction);
        }

        /// <summary>
        /// Treats a null session or null capabilities as not reusable; otherwise it defers to
        /// Capabilities.AreCompatible.
        /// </summary>
        private bool ReuseSession(Session session, Capabilities capabilities)
        {
            if (session == null || capabilities == null)
            {
                return false;
            }

            return session.Capabilities.AreCompatible(capabilities);
        }

        private Session FindCompatibleSession(Capabilities capabilities)
        {
            if (capabilities == null)
            {
                return null;
            }

            // Only sessions that are Running, Creating or Deploying are considered.
            // SingleOrDefault returns null when none match and throws InvalidOperationException
            // when more than one matches.
            var existingSession = this.sessionFactory.Sessions.Values.SingleOrDefault(session =>
                (session.Status == SessionStatus.Running || session.Status == SessionStatus.Creating || session.Status == SessionStatus.Deploying) &&
                session.Capabilities.AreCompatible(capabilities));

            return existingSession;
        }

        private string FormatText(IEnumerable<string> text)
        {
            // Concatenates the chunks with no separator. An empty sequence gives an empty string.
            return string.Join(string.Empty, text);
        }

        /// <summary>
        /// Shared by the legacy timeout fields: null means leave unchanged, a negative value throws
        /// InvalidArgument, and any other value is taken as milliseconds. For example, 1500 gives a
        /// timeout of 1.5 s.
        /// </summary>
        private void SetTimeout(int? value, Action<TimeSpan> setter)
        {
            if (value == null)
            {
                return;
            }

            if (value < 0)
            {
                throw new WebDriverException(Primitives.WebDriverError.InvalidArgument);
            }

            setter(TimeSpan.FromMilliseconds(value.Value));
        }

        private async Task SetOrientationInner(SetOrientationRequest request, CancellationToken cancellationToken)
        {
            // The requested orientation is cast to the Android ScreenOrientation enum that the
            // driver takes. Waiter.WaitForActionComplete then runs before the logged action
            // finishes.
            await this.Player.Driver.SetOrientation((Dalrilor.Common.Android.ScreenOrientation)request.Orientation, cancellationToken).ConfigureAwait(false);
            await Waiter.WaitForActionComplete(cancellationToken).ConfigureAwait(false);
        }

        private async Task<WidgetRecorderClient> StartRecording(CancellationToken cancellationToken)
        {
            // Reads the device and the app endpoints before the recorder check, because both are
            // passed to the orchestrator when the recorder is first created.
            var device = this.Session.Device;
            var endpoints = this.Session.ApplicationDetails.EndPoints;

            // The recorder is created once per session and then shared. Later recording requests
            // only add new clients to it.
            if (this.Session.Recorder == null)
            {
                var orchestrator = await this.Session.GetOrchestrator().ConfigureAwait(false);
                var recorder = await orchestrator.StartRecording(device, endpoints, cancellationToken).ConfigureAwait(false);
                this.Session.Recorder = recorder;
            }

            // Create a new client and start broadcasting the creation of a new recorder session.
            var recorderClient = new WidgetRecorderClient(action =>
            {
                // The callback is synchronous, so each recorded action is sent by blocking on
                // SendEvent until it completes.
                this.SendEvent(this.ToCommandData(action), null, null, false, cancellationToken).GetAwaiter().GetResult();
            });

            // The client is registered before the NewSessionAction is sent.
            await this.Session.Recorder.RegisterRecorderClient(recorderClient).ConfigureAwait(false);

            // Broadcast the new session to any other recorders.
            var newSessionAction = new NewSessionAction
            {
                DeviceId = this.Session.Device.UniqueId,
                ApplicationId = this.Session.ApplicationDetails.AppId,
                ApplicationVersion = this.Session.ApplicationDetails.AppVersion
            };

            // The NewSessionAction carries the session's device ID, app ID and app version, and is
            // sent as the stream's first event. The returned client is what Record releases when
            // the request ends.
            await this.SendEvent(JsonConvert.SerializeObject(newSessionAction), null, null, false, cancellationToken).ConfigureAwait(false);

            return recorderClient;
        }
    }
}
