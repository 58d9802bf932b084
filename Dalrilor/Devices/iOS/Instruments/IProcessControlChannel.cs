using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Launches, observes and kills processes on the device, over the instruments process control
    /// service.
    /// </summary>
    public interface IProcessControlChannel
    {
        /// <summary>
        /// Occurs when a process the channel observes writes output.
        /// </summary>
        event EventHandler<OutputReceivedEventArgs> OutputReceived;

        /// <summary>
        /// Gets the index of the channel.
        /// </summary>
        int ChannelIndex { get; }

        /// <summary>
        /// Launches an application in a suspended state and returns its process identifier.
        /// </summary>
        Task<int> LaunchSuspendedProcess(string devicePath, string bundleIdentifier, Dictionary<string, object> environment, Collection<object> arguments, Dictionary<string, object> options, CancellationToken cancellationToken);

        /// <summary>
        /// Keeps the process active while the device is locked or dimmed.
        /// </summary>
        Task<object> StartObservingPid(int pid, CancellationToken cancellationToken);

        /// <summary>
        /// Terminates a process.
        /// </summary>
        Task<object> KillPid(int pid, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the process identifier of the running application with the given bundle identifier.
        /// </summary>
        Task<int> GetProcessIdentifierForBundleIdentifier(string bundleIdentifier, CancellationToken cancellationToken);

        /// <summary>
        /// Waits until the process ends.
        /// </summary>
        Task WaitForProcessExit(int pid, CancellationToken cancellationToken);
    }
}
