using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.Devices.iOS;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Starts, runs and stops XCUI test plans and reports their progress through events.
    /// </summary>
    public interface IXcuiTester
    {
        /// <summary>
        /// General progress events, in the categories of XcuiTestStatusCategory.
        /// </summary>
        event EventHandler<StatusEventArgs> StatusUpdate;

        event EventHandler TestPlanStarted;

        /// <summary>
        /// Carries the device error when the test plan could not start.
        /// </summary>
        event EventHandler<NSErrorEventArgs> TestPlanFailedToStart;

        event EventHandler ReceivedEnterBackgroundNotification;

        event EventHandler EnteringBackgroundFailed;

        /// <summary>
        /// Occurs when the console output of the async process written to its Error stream is received, or when
        /// the top-level XCTest process has written output in its Error stream.
        /// </summary>
        event EventHandler<OutputReceivedEventArgs> OutputReceived;

        /// <summary>
        /// Runs an XCUITest on a test device or simulator.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <see cref="Launch"/>
        /// is similar to <see cref="Run"/>,
        /// but also returns a long-running <see cref="Task"/> which represents the Xcuitest task.
        /// </para>
        /// <para>
        /// Developers can use this long-running task to implement the <see cref="IAckQueue"/> interface or call
        /// <see cref="InstrumentsClient.Acknowledge(int, int?, CancellationToken)"/>.
        /// </para>
        /// </remarks>
        /// <returns>
        /// A long running task which represents the XCUITest.
        /// </returns>
        Task<Task> Launch(
            string testBundleIdentifier,
            string testModuleName,
            AppleVersion xctestVersion,
            Version iosVersion,
            string deviceId,
            Dictionary<string, object> customConfiguration,
            Dictionary<string, object> customEnvironment,
            int xcuiTestPlanTimeout,
            Action<string> progress,
            Action<Task> onXcuiTaskCreated,
            Func<Task> sendAppsToBackground,
            CancellationToken cancellationToken);

        /// <summary>
        /// Runs an XCUITest on a test device or simulator.
        /// </summary>
        Task Run(
            string bundleIdentifier,
            string testModuleName,
            AppleVersion xctestVersion,
            Version iosVersion,
            string deviceId,
            Dictionary<string, object> customConfiguration,
            Dictionary<string, object> customEnvironment,
            bool waitForExit,
            CancellationToken cancellationToken);

        /// <summary>
        /// Stops the running test.
        /// </summary>
        Task Stop(CancellationToken cancellationToken);
    }
}
