/*
 * Declares how the device agent is installed, launched and stopped on a device through an
 * IiOSDeviceProvider. One InstallDeviceAgent overload also takes orchestration settings.
 * LaunchWebDriverAgent returns an EndPoint, and every member reports text progress and accepts a
 * cancellation token.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Primitives;
using Dalrilor.Runtime.iOS;

namespace Dalrilor.Runtime
{
    public interface IDeviceAgentInstaller
    {
        Task InstallDeviceAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken);

        Task InstallDeviceAgent(IDevice device, IiOSDeviceProvider deviceProvider, IOrchestrationSettings settings, IProgress<string> progress, CancellationToken cancellationToken);

        Task<EndPoint> LaunchWebDriverAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken);

        Task KillWebDriverAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken);
    }
}
