/*
 * Kinds of status an XCUITest run reports, with implicit values 0 to 10 in declaration order.
 */
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Defines the status of an Xcuitest execution. 
    /// </summary>
    public enum XcuiTestStatusCategory
    {
        DebugMessageReceived,
        ActivityFinished,
        UITestingInitialized,
        TestSuiteStarted,
        TestSuiteFinished,
        TestPlanStarted,
        TestCaseStarted,
        TestCaseFinished,
        ActivityStarting,
        OutputReceived,
        /// <summary>
        /// TestPlanFinished is last and therefore 10; adding a member before it changes its value.
        /// </summary>
        TestPlanFinished
    }
}
