using Dalrilor.iOS.Instruments.Archives;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The test manager session of a UI test run: opens the session, waits for the test bundle and
    /// starts the test plan.
    /// </summary>
    public interface IXcuiTestClient : IDisposable
    {
        /// <summary>
        /// Initiates a new test manager session.
        /// </summary>
        Task InitiateSession(Guid identifier, string client, string path, int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Waits until the test runner reports that its test bundle is ready.
        /// </summary>
        Task WaitForTestBundleReady(Guid identifier, string testModuleName, IInstalledApp testBundle, string appBundlePath, int protocolVersion, Dictionary<string, object> customConfiguration, CancellationToken cancellationToken);

        /// <summary>
        /// Starts the test plan; returns the error of the device when UI testing failed to start.
        /// </summary>
        Task<NSError> StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the progress of the test run until it ends.
        /// </summary>
        Task ReadProgress(CancellationToken cancellationToken);
    }
}
