/*
 * Tests the gates around sessions made by SessionFactory. The two session filter attributes either
 * attach the session they find to the controller or set an ErrorResult. CreateSession without
 * licence features throws before the factory registers anything, and WebDriverExceptionFilter
 * turns that exception into an error response. Session.Start rejects missing, ambiguous or
 * incomplete capabilities without touching the status. Each test builds its own factory through
 * NewSessionFactory, so sessions from one test are never visible to another, while the static
 * Device fake is shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.Licensing;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.Logger;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;
using Dalrilor.WebDriver.Strategies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Sessions
{
    public class SessionTests
    {
        /// <summary>
        /// Its UniqueId equals the DeviceId that the licence test requests. ProviderId is a fresh
        /// Guid each time the class is loaded.
        /// </summary>
        private static readonly IDevice Device = Fake.Of<IDevice>(new Dictionary<string, object>
        {
            ["ProviderId"] = Guid.NewGuid(),
            ["UniqueId"] = "emulator-5554",
        });

        private static SessionFactory NewSessionFactory()
        {
            // Built from fakes over empty dictionaries, four nulls and empty orchestrator and
            // strategy lists, this factory can register and look up sessions. The tests below
            // never take a session past Start's capability checks.
            return new SessionFactory(
                Fake.Of<IApplicationStore>(new Dictionary<string, object>()),
                null,
                null,
                null,
                Fake.Of<IApplicationRunner>(new Dictionary<string, object>()),
                Fake.Of<IDeviceProviderFactory>(new Dictionary<string, object>()),
                new AutomationOrchestratorFactory(Array.Empty<IAutomationOrchestrator>()),
                Fake.Of<IAppPackageFactory>(new Dictionary<string, object>()),
                null,
                new WidgetClassFactory(),
                new StrategyFactory(Array.Empty<IStrategy>()));
        }

        /// <summary>
        /// Calls the filter's OnActionExecuting directly on a bare MVC context and returns that
        /// context. A null Result means the request would go on to the action; a set Result
        /// short-circuits it.
        /// </summary>
        private static ActionExecutingContext RunFilter(ActionFilterAttribute filter, string sessionId, WebDriverController controller)
        {
            var routeData = new RouteData();
            // The filters read the session id from this route value, keyed "sessionid".
            routeData.Values["sessionid"] = sessionId;
            // The controller is passed as the context's controller object so that a filter that
            // accepts the session can set its Session property.
            var context = new ActionExecutingContext(new ActionContext(new DefaultHttpContext(), routeData, new ActionDescriptor()), new List<IFilterMetadata>(), new Dictionary<string, object>(), controller);
            filter.OnActionExecuting(context);
            return context;
        }

        [Fact]
        public void TheFiltersHandTheSessionToTheControllerOrRefuseTheRequest()
        {
            SessionFactory factory = NewSessionFactory();
            // The new session is not Running, so the running-session filter below refuses it.
            Session session = factory.Create(Device, Guid.NewGuid(), ApplicationType.Native);

            // A well-formed Guid that the factory does not know yields InvalidSessionId, which
            // WebDriverStatusCodes maps to HTTP 404.
            var unknown = (ErrorResult)RunFilter(new RequiresValidSessionFilterAttribute(factory), Guid.NewGuid().ToString(), new WebDriverController()).Result;
            Assert.Equal(WebDriverError.InvalidSessionId, unknown.GetResponse().Status);
            Assert.Equal(404, (int)WebDriverStatusCodes.GetStatusCode(unknown.Status));
            // A route value that is not a Guid gets the same InvalidSessionId result rather than
            // an exception.
            Assert.Equal(WebDriverError.InvalidSessionId, ((ErrorResult)RunFilter(new RequiresValidSessionFilterAttribute(factory), "not-a-guid", new WebDriverController()).Result).Status);

            var starting = new WebDriverController();
            // Passing means a null Result and the controller holding the very instance the factory
            // created.
            Assert.Null(RunFilter(new RequiresValidSessionFilterAttribute(factory), session.Id.ToString(), starting).Result);
            Assert.Same(session, starting.Session);

            // A known session that is not yet Running gets SessionNotCreated, and the response
            // still carries that session's id.
            var refused = (ErrorResult)RunFilter(new RequiresRunningSessionFilterAttribute(factory), session.Id.ToString(), new WebDriverController()).Result;
            Assert.Equal(WebDriverError.SessionNotCreated, refused.Status);
            Assert.Equal(session.Id, refused.GetResponse().SessionId);

            // Setting the status directly stands in for a completed start, after which the same
            // filter lets the request through.
            session.Status = SessionStatus.Running;
            var running = new WebDriverController();
            Assert.Null(RunFilter(new RequiresRunningSessionFilterAttribute(factory), session.Id.ToString(), running).Result);
            Assert.Same(session, running.Session);
        }

        [Fact]
        public async Task WithoutALicenceCreatingASessionIsRefusedBeforeASessionExists()
        {
            SessionFactory factory = NewSessionFactory();
            // The provider fake returns Device for any unique id, and the licence is built from an
            // empty list, so it grants nothing.
            var controller = new SessionController(
                new NoOpTestLogger(),
                factory,
                Fake.Of<IDeviceProviderFactory>(new Dictionary<string, object> { ["GetDeviceByUniqueId"] = (Func<string, IDevice>)(id => Device) }),
                Fake.Of<IApplicationStore>(new Dictionary<string, object>()),
                new LicenseInformation(Array.Empty<string>()),
                new WidgetClassFactory());
            var request = new CreateSessionRequest() { DesiredCapabilities = new Capabilities() { DeviceId = "emulator-5554", ApplicationType = ApplicationType.Device } };

            // Assert.Empty on factory.Sessions shows the licence check runs before the factory
            // registers a session.
            var exception = await Assert.ThrowsAsync<LicenseException>(() => controller.CreateSession(request));
            Assert.Empty(factory.Sessions);

            // Runs the thrown LicenseException through the exception filter as MVC would after an
            // action throws.
            var context = new ExceptionContext(new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>()) { Exception = exception };
            new WebDriverExceptionFilter().OnException(context);
            var body = (Error)((ErrorResult)context.Result).GetResponse().Value;
            // The licence failure surfaces as UnknownError, with a message that begins with the
            // licence wording.
            Assert.Equal(WebDriverError.UnknownError, ((ErrorResult)context.Result).Status);
            Assert.StartsWith("Your license does not allow you to run ", body.ErrorMessage);
        }

        [Fact]
        public async Task StartRejectsIncompleteCapabilitiesAndLeavesTheStatusAlone()
        {
            SessionFactory factory = NewSessionFactory();
            Session session = factory.Create(Device, Guid.NewGuid(), ApplicationType.Native);

            // A freshly created session has no Capabilities yet, and Start refuses it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => session.Start(CancellationToken.None));

            // None, Unknown and a combination of two types are all rejected, even with an AppId
            // present.
            foreach (var type in new[] { ApplicationType.None, ApplicationType.Unknown, ApplicationType.Native | ApplicationType.WebApp })
            {
                session.Capabilities = new Capabilities() { ApplicationType = type, AppId = "com.example" };
                await Assert.ThrowsAsync<InvalidOperationException>(() => session.Start(CancellationToken.None));
            }

            // App without an AppId fails with a message that mentions the application ID.
            session.Capabilities = new Capabilities() { ApplicationType = ApplicationType.App };
            var noApp = await Assert.ThrowsAsync<InvalidOperationException>(() => session.Start(CancellationToken.None));
            Assert.Contains("application ID", noApp.Message);

            // Device with no device set fails with a message that mentions the device.
            session.Capabilities = new Capabilities() { ApplicationType = ApplicationType.Device };
            session.Device = null;
            var noDevice = await Assert.ThrowsAsync<InvalidOperationException>(() => session.Start(CancellationToken.None));
            Assert.Contains("device", noDevice.Message);

            // After every failed Start the status is still Unknown, so validation happens before
            // any status change.
            Assert.Equal(SessionStatus.Unknown, session.Status);
        }
    }
}
