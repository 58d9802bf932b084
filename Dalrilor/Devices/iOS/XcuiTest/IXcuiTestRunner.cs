using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// Launches the test runner process of a UI test run and waits for it to end.
    /// </summary>
    public interface IXcuiTestRunner : IDisposable
    {
        /// <summary>
        /// Occurs when the test runner process writes output.
        /// </summary>
        event EventHandler<OutputReceivedEventArgs> OutputReceived;

        /// <summary>
        /// Opens the process control channel and stops a test runner left running.
        /// </summary>
        Task PrepareToConnect(string bundleIdentifier, CancellationToken cancellationToken);

        /// <summary>
        /// Launches the test runner process and returns its process identifier.
        /// </summary>
        Task<int> Connect(IInstalledApp app, string testModuleName, string testConfigurationPath, string frameworksPath, Guid sessionIdentifier, Dictionary<string, object> customEnvironment, CancellationToken cancellationToken);

        /// <summary>
        /// Waits until the test runner process ends.
        /// </summary>
        Task Run(int protocolVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Stops the test runner process.
        /// </summary>
        Task Stop(CancellationToken cancellationToken);
    }
}
