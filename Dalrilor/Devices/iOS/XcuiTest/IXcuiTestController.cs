using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The control session of a UI test run, which authorizes the test process.
    /// </summary>
    public interface IXcuiTestController : IDisposable
    {
        /// <summary>
        /// Initiates a control session for the test process <paramref name="testProcessId"/>.
        /// </summary>
        Task InitiateControlSession(int testProcessId, IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Initiates a control session before the test process runs.
        /// </summary>
        Task InitiateControlSession(IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Authorizes the test session of the process <paramref name="processId"/>.
        /// </summary>
        Task AuthorizeTestSession(int processId, IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the progress of the control session until it ends.
        /// </summary>
        Task ReadProgress(CancellationToken cancellationToken);
    }
}
