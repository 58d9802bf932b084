/*
 * Wraps an IAndroidDeviceProvider so that every Android-specific call runs inside a Tracer scope.
 * Each method creates a Tracer from the inner provider's runtime type and its own member name,
 * then forwards its arguments unchanged to the inner provider. The Tracer is disposed when the
 * call returns or throws. The inherited TracedDeviceProvider receives the same inner provider for
 * the general device members. The only state is the inner reference, so calls need no particular
 * order, and with no catch blocks, exceptions from the inner provider propagate to the caller.
 */
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.Logging;
using Dalrilor.Common.Messaging;
using Dalrilor.Common.Runtime.Acr;
using Dalrilor.Common.Runtime.Design.LogicalEventPropagation;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// Lets the debugger step over these pass-through members, so stepping into a call lands in the
    /// inner provider rather than this wrapper.
    /// </summary>
    [DebuggerStepThrough]
    internal class TracedAndroidDeviceProvider : TracedDeviceProvider, IAndroidDeviceProvider
    {
        /// <summary>
        /// The wrapped provider, kept under its Android interface type so the Android-only members
        /// can be forwarded; it is assigned only in the constructor.
        /// </summary>
        private IAndroidDeviceProvider inner;

        /// <summary>
        /// Initializes a new instance of the TracedAndroidDeviceProvider class.
        /// </summary>
        /// <param name="inner">
        /// The inner device provider to wrap.
        /// </param>
        public TracedAndroidDeviceProvider(IAndroidDeviceProvider inner)
                    : base(inner)
        {
            // base(inner) has already run by the time this check executes, because a constructor
            // initializer runs before the constructor body.
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            this.inner = inner;
        }

public void ConnectTo(IPEndPoint address)
        {
            // GetType() is evaluated on each call, so the trace names the concrete inner class
            // rather than this wrapper; inner cannot be null here because the constructor rejects
            // null.
            using (new Tracer(this.inner.GetType(), "ConnectTo"))
            {
                this.inner.ConnectTo(address);
            }
        }
/// <summary>
/// Shares the trace name ConnectTo with the IPEndPoint overload, so the trace does not tell the two
/// overloads apart by name.
/// </summary>
public void ConnectTo(DnsEndPoint address)
        {
            using (new Tracer(this.inner.GetType(), "ConnectTo"))
            {
                this.inner.ConnectTo(address);
            }
        }
public void CreateDirectory(IDevice device, string directory, string permission)
        {
            using (new Tracer(this.inner.GetType(), "CreateDirectory"))
            {
                this.inner.CreateDirectory(device, directory, permission);
            }
        }
public void DeleteFileIfExists(IDevice device, string path)
        {
            using (new Tracer(this.inner.GetType(), "DeleteFileIfExists"))
            {
                this.inner.DeleteFileIfExists(device, path);
            }
        }
/// <summary>
/// Awaiting inside the using keeps the Tracer alive until the inner task completes, faults or is
/// cancelled; returning the task without awaiting would dispose it as soon as the task was handed
/// back.
/// </summary>
public async Task<string> ExecuteShellCommand(IDevice device, string command, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), "ExecuteShellCommand"))
            {
                // ConfigureAwait(false) means the continuation, including the Tracer's disposal,
                // may run on a thread-pool thread instead of the caller's synchronization context.
                return await this.inner.ExecuteShellCommand(device, command, cancellationToken).ConfigureAwait(false);
            }
        }
public async Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool thirdPartyOnly, bool includeTestServers, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), "GetInstalledApplications"))
            {
                return await this.inner.GetInstalledApplications(device, thirdPartyOnly, includeTestServers, cancellationToken).ConfigureAwait(false);
            }
        }
public async Task ForceStop(IDevice device, RunningProcess process, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), "ForceStop"))
            {
                // The await matters even with no result, so that the Tracer is disposed only after
                // the stop has finished.
                await this.inner.ForceStop(device, process, cancellationToken).ConfigureAwait(false);
            }
        }
public string GetEnvironmentVariable(IDevice device, string environmentVariableName)
        {
            using (new Tracer(this.inner.GetType(), "GetEnvironmentVariable"))
            {
                return this.inner.GetEnvironmentVariable(device, environmentVariableName);
            }
        }
public string GetFileContents(IDevice device, string path)
        {
            using (new Tracer(this.inner.GetType(), "GetFileContents"))
            {
                return this.inner.GetFileContents(device, path);
            }
        }
/// <summary>
/// The using ends when the enumerable is returned, so if the inner provider yields results lazily,
/// the enumeration itself runs outside the Tracer scope.
/// </summary>
public IEnumerable<NetstatRow> GetNetworkStatistics(IDevice device)
        {
            using (new Tracer(this.inner.GetType(), "GetNetworkStatistics"))
            {
                return this.inner.GetNetworkStatistics(device);
            }
        }
public string GetPackagePath(IDevice device, string packageName)
        {
            using (new Tracer(this.inner.GetType(), "GetPackagePath"))
            {
                return this.inner.GetPackagePath(device, packageName);
            }
        }
/// <summary>
/// The coordinates are forwarded without validation or scaling.
/// </summary>
public void Tap(IDevice device, int x, int y)
        {
            using (new Tracer(this.inner.GetType(), "Tap"))
            {
                this.inner.Tap(device, x, y);
            }
        }
public void Back(IDevice device)
        {
            using (new Tracer(this.inner.GetType(), "Back"))
            {
                this.inner.Back(device);
            }
        }
/// <summary>
/// The text, including null or empty, is forwarded unchecked; any validation is left to the inner
/// provider.
/// </summary>
public void Type(IDevice device, string text)
        {
            using (new Tracer(this.inner.GetType(), "Type"))
            {
                this.inner.Type(device, text);
            }
        }
public string GetProperty(IDevice device, string propertyName)
        {
            using (new Tracer(this.inner.GetType(), "GetProperty"))
            {
                return this.inner.GetProperty(device, propertyName);
            }
        }
/// <summary>
/// As with GetNetworkStatistics, any lazy enumeration happens after the Tracer is disposed.
/// </summary>
public IEnumerable<string> GetUnixSocketPaths(IDevice device)
        {
            using (new Tracer(this.inner.GetType(), "GetUnixSocketPaths"))
            {
                return this.inner.GetUnixSocketPaths(device);
            }
        }
public async Task<EndPoint> StartPortForwarding(IDevice device, string deviceSocket)
        {
            using (new Tracer(this.inner.GetType(), "StartPortForwarding"))
            {
                return await this.inner.StartPortForwarding(device, deviceSocket).ConfigureAwait(false);
            }
        }
public async Task<EndPoint> StartReversePortForwarding(IDevice device, string deviceSocket)
        {
            using (new Tracer(this.inner.GetType(), "StartPortForwarding"))
            {
                return await this.inner.StartReversePortForwarding(device, deviceSocket).ConfigureAwait(false);
            }
        }
/// <summary>
/// The default of 3000 applies only when callers hold this concrete type; calls made through
/// IAndroidDeviceProvider use the interface's default, because optional values are bound at compile
/// time from the static type at the call site.
/// </summary>
public async Task WaitForFileExists(IDevice device, string path, CancellationToken ct, int timeOut = 3000)
        {
            using (new Tracer(this.inner.GetType(), "WaitForFileExists"))
            {
                await this.inner.WaitForFileExists(device, path, ct, timeOut).ConfigureAwait(false);
            }
        }
/// <summary>
/// Follows the same default-binding rule for timeOut as WaitForFileExists.
/// </summary>
public async Task WaitForSocketExists(IDevice device, string socket, CancellationToken ct, int timeOut = 3000)
        {
            using (new Tracer(this.inner.GetType(), "WaitForSocketExists"))
            {
                await this.inner.WaitForSocketExists(device, socket, ct, timeOut).ConfigureAwait(false);
            }
        }
public async Task<IEnumerable<string>> FindSockets(IDevice device, string socketPattern, CancellationToken ct)
        {
            using (new Tracer(this.inner.GetType(), "FindSockets"))
            {
                return await this.inner.FindSockets(device, socketPattern, ct).ConfigureAwait(false);
            }
        }
/// <summary>
/// Delivers output through lineReceiver instead of returning it, yet shares the ExecuteShellCommand
/// trace name with the string-returning overload.
/// </summary>
public async Task ExecuteShellCommand(IDevice device, string command, Action<string> lineReceiver, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), "ExecuteShellCommand"))
            {
                await this.inner.ExecuteShellCommand(device, command, lineReceiver, cancellationToken).ConfigureAwait(false);
            }
        }
/// <summary>
/// The stream goes to the inner provider as is; this wrapper neither reads, rewinds nor disposes
/// it.
/// </summary>
public void PushFile(IDevice device, Stream stream, string path, int permissions)
        {
            using (new Tracer(this.inner.GetType(), "PushFile"))
            {
                this.inner.PushFile(device, stream, path, permissions);
            }
        }

/// <summary>
/// Synchronous, so the Tracer spans the whole installation, including any progress reports the
/// inner provider makes.
/// </summary>
public void Install(IDevice device, ApkPackage application, Guid apkIdentifier, DateTime modified, IProgress<int> progress)
        {
            using (new Tracer(this.inner.GetType(), "Install"))
            {
                this.inner.Install(device, application, apkIdentifier, modified, progress);
            }
        }

/// <inheritdoc/>
        public bool FileExists(IDevice device, string path)
        {
            using (new Tracer(this.inner.GetType(), "FileExists"))
            {
                return this.inner.FileExists(device, path);
            }
        }
        /// <summary>
        /// As with the other async members, the Tracer covers the awaited inner call until it
        /// finishes.
        /// </summary>
        public async Task InstallIfNewer(IDevice device, Stream stream, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), "InstallIfNewer"))
            {
                await this.inner.InstallIfNewer(device, stream, cancellationToken).ConfigureAwait(false);
            }
        }

}
}
