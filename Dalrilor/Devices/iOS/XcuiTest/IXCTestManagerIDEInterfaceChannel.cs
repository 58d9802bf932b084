using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.XcuiTest;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The test manager channel over which a test plan is started and its progress is read.
    /// </summary>
    internal interface IXCTestManagerIDEInterfaceChannel
    {
        event EventHandler<DebugMessageEventArgs> DebugMessageReceived;

        event EventHandler<ActivityEventArgs> ActivityFinished;

        event EventHandler<ActivityEventArgs> ActivityStarting;

        event EventHandler TestPlanStarted;

        event EventHandler TestPlanFinished;

        event EventHandler UITestingInitializing;

        event EventHandler<NSErrorEventArgs> UITestingInitializationFailed;

        event EventHandler<TestSuiteStartedEventArgs> TestSuiteStarted;

        event EventHandler<TestSuiteFinishedEventArgs> TestSuiteFinished;

        event EventHandler<TestCaseStartedEventArgs> TestCaseStarted;

        event EventHandler<TestCaseFinishedEventArgs> TestCaseFinished;

        /// <summary>
        /// Asks the test runner to start executing its test plan.
        /// </summary>
        Task StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Reads one progress message of the test run and raises its event; <see langword="false"/>
        /// once the channel has no more messages.
        /// </summary>
        Task<bool> ReadProgress(CancellationToken cancellationToken);
    }
}
