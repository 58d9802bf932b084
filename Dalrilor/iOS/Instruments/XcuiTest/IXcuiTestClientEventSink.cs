using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using System;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// The event sink for the event which are coming from 
    /// <para>
    /// A ios device to the <see cref="XCTestManagerIDEInterface"/> channel.
    /// </para>
    /// </summary>
    public interface IXcuiTestClientEventSink
    {
        /// <summary>
        /// Receives events coming from the device's test manager IDE channel.
        /// </summary>
        void DebugMessageReceived(object sender, DebugMessageEventArgs e);

        void ActivityFinished(object sender, ActivityEventArgs e);

        void ActivityStarting(object sender, ActivityEventArgs e);

        /// <summary>
        /// Plan start and finish carry no payload.
        /// </summary>
        void TestPlanStarted(object sender, EventArgs e);

        void TestPlanFinished(object sender, EventArgs e);

        void UITestingInitializing(object sender, EventArgs e);

        /// <summary>
        /// Carries the device error when UI testing could not initialize.
        /// </summary>
        void UITestingInitializationFailed(object sender, NSErrorEventArgs e);

        void TestSuiteStarted(object sender, TestSuiteStartedEventArgs e);

        void TestSuiteFinished(object sender, TestSuiteFinishedEventArgs e);

        void TestCaseStarted(object sender, TestCaseStartedEventArgs e);

        void TestCaseFinished(object sender, TestCaseFinishedEventArgs e);
    }
}
