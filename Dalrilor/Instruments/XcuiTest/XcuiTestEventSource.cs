/*
 * Records the stages of an Xcode UI test run on a device as structured log entries on one shared
 * instance. The stages are session setup, test process launch and bundle readiness, control
 * session and test plan start, Test Manager/IDE channel setup, test case and suite progress, and
 * background transitions. Every method calls IsEnabled first and logs only if it passes, each with
 * its own event ID and template. Routine stages log at Information, chattier detail such as status
 * updates and connection steps at Debug, and failures at Error. Logger has no initializer, so
 * nothing is written until a logger is assigned.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Dalrilor.Instruments.XcuiTest
{
    /// <summary>
    /// Provides logging information about Xcode UI Testing.
    /// </summary>
    internal class XcuiTestEventSource
    {
        /// <summary>
        /// The single shared instance: InstrumentsEventSources.Initialize assigns its Logger from a
        /// factory, and every caller using Instance then writes to that logger.
        /// </summary>
        public static XcuiTestEventSource Instance { get; private set; } = new XcuiTestEventSource();

        /// <summary>
        /// Gets or sets the <see cref="ILogger"/> object that gathers logging information about
        /// Xcode UI Testing.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// A method invoke on the test bundle is received.
        /// </summary>
        public void MethodInvokeRequest(string channelName, string methodName)
        {
            // Skipping Log when Information is off avoids allocating the argument array, and
            // IsEnabled also covers the initial null Logger.
            if (this.IsEnabled(LogLevel.Information))
            {
                // MethodInvokeRequestVerbose uses the same template, but this is event 1 at
                // Information and that one is event 25 at Debug, so a level filter can keep either
                // form.
                this.Logger.Log(LogLevel.Information, new EventId(1, "MethodInvokeRequest"), "Class {0} got a {1} method invoke request", channelName, methodName);
            }
        }

        /// <summary>
        /// A debug message was received.
        /// </summary>
        /// <param name="message">
        /// The debug message which was received.
        /// </param>
        public void DebugMessageReceived(string message)
        {
            // Logged at Debug, so under a typical Information minimum these messages are dropped
            // before any formatting happens.
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(2, "DebugMessageReceived"), "Received a debug message: {0}", message);
            }
        }

        /// <summary>
        /// An activity is finished.
        /// </summary>
        /// <param name="testCase">
        /// The test case in which the activity finished.
        /// </param>
        /// <param name="activityTitle">
        /// The activity which finished.
        /// </param>
        public void ActivityFinished(string testCase, string activityTitle, string method)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, "ActivityFinished"), "Test case {0}:{2} finished activity {1}", testCase, activityTitle, method);
            }
        }

        /// <summary>
        /// An activity is just starting.
        /// </summary>
        /// <param name="testCase">
        /// The test case in which the activity occurs.
        /// </param>
        /// <param name="activityTitle">
        /// The activity which is just starting.
        /// </param>
        public void ActivityStarting(string testCase, string activityTitle, string method)
        {
            // Paired with ActivityFinished (event 3): both log the same three strings, so the
            // start and end entries for one activity can be matched by their values.
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, "ActivityStarting"), "Test case {0}:{2} is starting activity {1}", testCase, activityTitle, method);
            }
        }

        /// <summary>
        /// A test case has started.
        /// </summary>
        /// <param name="testClass">
        /// The test case that has started.
        /// </param>
        public void TestCaseStarted(string testClass, string method)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Event 5 marks the start. Its end is event 36 in TestCaseFinished, so IDs in this
                // class are unique but do not follow the order in which the events occur.
                this.Logger.Log(LogLevel.Information, new EventId(5, "TestCaseStarted"), "Test case {0}:{1} started", testClass, method);
            }
        }

        /// <summary>
        /// A test case has finished.
        /// </summary>
        /// <param name="testClass">
        /// The test case that has finished.
        /// </param>
        public void TestCaseFinished(string testClass, string method)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // IDs 36 and 37 follow the otherwise sequential 1 to 35. A new event needs a
                // number not yet used in this class, such as 38.
                this.Logger.Log(LogLevel.Information, new EventId(36, "TestCaseFinished"), "Test case {0}:{1} finished", testClass, method);
            }
        }

        /// <summary>
        /// A test suite has started.
        /// </summary>
        /// <param name="testSuite">
        /// The test suite that has started.
        /// </param>
        /// <param name="timestamp">
        /// The timestamp at which the test suite started.
        /// </param>
        public void TestSuiteStarted(string testSuite, DateTime timestamp)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The DateTime is passed as a value, so how it appears in text is up to the
                // logging provider, as is the DateTimeOffset in TestSuiteFinished.
                this.Logger.Log(LogLevel.Information, new EventId(6, "TestSuiteStarted"), "Test suite {0} started at {1}", testSuite, timestamp);
            }
        }

        /// <summary>
        /// A test suite has finished.
        /// </summary>
        /// <param name="testClass">
        /// The test suite that has finished.
        /// </param>
        /// <param name="time">
        /// The time at which the test suite finished.
        /// </param>
        public void TestSuiteFinished(string testClass, DateTimeOffset time)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(37, "TestSuiteFinished"), "Test suite {0} finished at {1}", testClass, time);
            }
        }

        public void XcuiTestStarting(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // udid is logged by each device-level event in this class, so entries for one
                // device can be grouped by that value.
                this.Logger.Log(LogLevel.Information, new EventId(7, "XcuiTestStarting"), "Starting an Xcode UI Test on device {0}", udid);
            }
        }

        public void InitiatingSession(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(8, "InitiatingSession"), "Initiating a session on device {0}", udid);
            }
        }

        /// <summary>
        /// Launching (event 9) and LaunchedTestProcess (event 10) bracket the process start, and
        /// only the second carries the pid.
        /// </summary>
        public void LaunchingTestProcess(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(9, "LaunchingTestProcess"), "Launching the test process on device {0}", udid);
            }
        }

        public void LaunchedTestProcess(string udid, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(10, "LaunchedTestProcess"), "Launched the test process on device {0}, with process ID {1}", udid, pid);
            }
        }

        /// <summary>
        /// elapsedMilliseconds is logged as given, and nothing here limits how often this is
        /// called. For example, waiting entries at 1500 ms followed by TestBundleReady at 3200 ms
        /// show the whole wait.
        /// </summary>
        public void WaitingForTestBundleReady(string udid, long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(11, "WaitingForTestBundleReady"), "Waiting for the test bundle to be ready on device {0}. Elapsed time: {1} ms.", udid, elapsedMilliseconds);
            }
        }

        public void TestBundleReady(string udid, long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(12, "TestBundleReady"), "The test bundle is ready on device {0}. Elapsed time: {1} ms.", udid, elapsedMilliseconds);
            }
        }

        /// <summary>
        /// The "-ing" and "-ed" pairs (13/14, 15/16, 17/19, 18/20, 21/22, 23/24) let a reader see
        /// which step was entered but not completed when a run stalls.
        /// </summary>
        public void InitiatingControlSession(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(13, "InitiatingControlSession"), "Initiating a control session on device {0}", udid);
            }
        }

        public void InitiatedControlSession(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(14, "InitiatedControlSession"), "Successfully initiated a control session on device {0}", udid);
            }
        }

        public void StartingTestPlan(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(15, "StartingTestPlan"), "Starting a test plan on device {0}", udid);
            }
        }

        public void StartedTestPlan(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(16, "StartedTestPlan"), "Successfully started the test plan on device {0}", udid);
            }
        }

        public void ReadingPublishedCapabilities()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(17, "ReadingPublishedCapabilities"), "Reading the published capabilities.");
            }
        }

        public void ReadingTestManagerIDEChannelRequest()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(18, "ReadingTestManagerIDEChannelRequest"), "Reading the Test Manager/IDE Channel request");
            }
        }

        public void ReadPublishedCapabilities()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(19, "ReadPublishedCapabilities"), "Read published capabilities");
            }
        }

        /// <summary>
        /// Completes the step opened by ReadingTestManagerIDEChannelRequest (event 18) and records
        /// the requested channel identifier together with its code.
        /// </summary>
        public void ReadTestManagerIDEChannelRequest(int channelCode, string channelIdentifier)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(20, "ReadTestManagerIDEChannelRequest"), "Read the Test Manager/IDE channel request. Requested channel {1} on code {0}.", channelCode, channelIdentifier);
            }
        }

        public void CreatingTestManagerIDEChannel()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(21, "CreatingTestManagerIDEChannel"), "Creating the Test Manager/IDE channel");
            }
        }

        public void CreatedTestManagerIDEChannel()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(22, "CreatedTestManagerIDEChannel"), "Created the Test Manager/IDE channel");
            }
        }

        public void ReadingTestBundleReadyMessage()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(23, "ReadingTestBundleReadyMessage"), "Reading the test bundle ready message.");
            }
        }

        public void ReadTestBundleReadyMessage()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(24, "ReadTestBundleReadyMessage"), "Read the test bundle ready message");
            }
        }

        /// <summary>
        /// Holds the same content as MethodInvokeRequest but at Debug, so it appears only when
        /// Debug is enabled for this category.
        /// </summary>
        public void MethodInvokeRequestVerbose(string channelName, string methodName)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(25, "MethodInvokeRequestVerbose"), "Class {0} got a {1} method invoke request", channelName, methodName);
            }
        }

        /// <summary>
        /// ConnectingController, ConnectingClient and ConnectedControllerAndClient (events 26 to
        /// 28) all log at Debug, so the connection steps show only when Debug is enabled.
        /// </summary>
        public void ConnectingController(string udid)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(26, "ConnectingController"), "Connecting the controller for device {0}", udid);
            }
        }
	
        public void ConnectingClient(string udid)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(27, "ConnectingClient"), "Connecting the client for device {0}", udid);
            }
        }
	
        public void ConnectedControllerAndClient(string udid)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(28, "ConnectedControllerAndClient"), "Connected the controller and client for device {0}", udid);
            }
        }
	
        /// <summary>
        /// Logged at Error, so this entry passes most minimum-level filters. The caller-supplied
        /// error text follows the fixed sentence.
        /// </summary>
        public void UITestingInitializationFailed(string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(29, "UITestingInitializationFailed"), "An error occurred while initializing UI Testing on the device. {0}", error);
            }
        }
	
        /// <summary>
        /// Success is logged at Information, while the attempt (AgentEnteringBackground) is at
        /// Debug and the failure at Error. An Information filter therefore shows the outcome but
        /// not the attempt.
        /// </summary>
        public void ReceivedEnterBackgroundNotification()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(30, "ReceivedEnterBackgroundNotification"), "The agent was successfully sent to the background.");
            }
        }
	
        public void AgentEnteringBackground()
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(31, "AgentEnteringBackground"), "The agent is sending itself to the background.");
            }
        }
	
        public void AgentFailedToEnterBackground()
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(32, "AgentFailedToEnterBackground"), "The agent failed to send itself to the background.");
            }
        }
	
        /// <summary>
        /// Carries both the device and the error text, so the failure can be tied to the
        /// StartingTestPlan entry for the same udid.
        /// </summary>
        public void TestPlanFailedToStart(string udid, string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(33, "TestPlanFailedToStart"), "The test plan failed to start on device {0}. {1}.", udid, error);
            }
        }

        /// <summary>
        /// Named placeholders make these four values structured properties called xctestVersion,
        /// iosVersion, testConfigurationFormat and protocolVersion, which a structured sink can
        /// query.
        /// </summary>
        public void UsingVersion(string xcTestVersion, string iosVersion, Dalrilor.iOS.Instruments.XcuiTest.XctestConfigurationFormat testConfigurationFormat, int protocolVersion)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(34, "UsingVersion"), "Using XCTest version {xctestVersion} on iOS version {iosVersion}, test configuration format {testConfigurationFormat} and protocol version {protocolVersion}", xcTestVersion, iosVersion, testConfigurationFormat, protocolVersion);
            }
        }

        /// <summary>
        /// Named placeholders keep category and message as separate properties, and Debug level
        /// keeps these frequent updates out of Information output.
        /// </summary>
        public void ReceivedStatusUpdate(string category, string message)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(35, "ReceivedStatusUpdate"), "Got a status update: {category}: {message}", category, message);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Logger stays null until it is set, and this check makes every method a no-op in that
            // state instead of throwing NullReferenceException.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
