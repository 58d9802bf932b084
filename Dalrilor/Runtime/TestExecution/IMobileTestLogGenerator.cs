/*
 * Declares a logger for mobile test events: a test launch, device start and readiness, app
 * deployment and launch, and gestures and text entry on widgets. Most events come in success and
 * failure pairs, and the failure variants for device start, deployment and launch also take the
 * Exception. Each event takes a timestamp, and most also take a duration. The Dispatcher,
 * Application, Filename and TestName properties are settable state held on the generator.
 */
using System;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime.TestExecution
{
    public interface IMobileTestLogGenerator
    {
        /// <summary>
        /// Gets or sets the dispatcher used to log to the mobile test log.
        /// </summary>
        IDispatcher Dispatcher { get; set; }

        IApplication Application { get; set; }

        string Filename { get; set; }

        string TestName { get; set; }

        bool ShouldLogTestLaunchedMessage { get; set; }

        void GestureNotPerformed(WidgetDefinition widget, string gestureName, DateTime timeStamp, TimeSpan duration);

        void GesturePerformed(WidgetDefinition widget, string gestureName, DateTime timeStamp, TimeSpan duration);

        void TextEntered(WidgetDefinition widget, string text, DateTime timeStamp, TimeSpan duration);

        void TextNotEntered(WidgetDefinition widget, string text, DateTime timeStamp, TimeSpan duration);

        /// <summary>
        /// Logs the MobileTestLog.
        /// </summary>
        /// <param name="timeStamp">
        /// The timestamp for this message.
        /// </param>
        void TestLaunched(DateTime timeStamp);

        void DeviceStarted(DateTime timeStamp, TimeSpan duration, IDevice device);

        void DeviceNotStarted(DateTime timeStamp, TimeSpan duration, IDevice device, Exception ex);

        void ApplicationDeployed(DateTime timeStamp, TimeSpan duration);

        void ApplicationNotDeployed(DateTime timeStamp, TimeSpan duration, Exception ex);

        void ApplicationLaunched(DateTime timeStamp, TimeSpan duration);

        void ApplicationNotLaunched(DateTime timeStamp, TimeSpan duration, Exception ex);

        void DeviceReady(DateTime timeStamp, IDevice device);

        void DeviceNotReady(DateTime timeStamp, IDevice device);

        /// <summary>
        /// InitializeLog takes no arguments, so anything it sets up can only come from the
        /// properties above.
        /// </summary>
        void InitializeLog();
    }
}
