/*
 * Turns a device, or a device ID, into a connected client for one device service. Each string-ID
 * method looks the device up through a fresh muxer client from CreateMuxerDeviceClient and then
 * calls the matching device method, which opens a second muxer client for the connection itself.
 * ConnectToLockdown(string) is the exception and connects through the lookup client directly. The
 * only state shared across calls is the logger factory and the settings MuxerHost, MuxerPort and
 * ForceTcp, which are read each time a muxer client is built. ConnectToEnergyLogClient also goes
 * through ConnectToLockdown to read the build version before it creates its client.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dalrilor.iOS.Instruments.Managed;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Dalrilor.iOS.Instruments.Tracing;
using Dalrilor.iOS.Instruments.XcuiTest;
using Dalrilor.iOS.Instruments.Managed.SpringBoardServices;
using Dalrilor.iOS.Instruments.Managed.DiagnosticsRelay;
using Dalrilor.iOS.Instruments.Managed.HouseArrest;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using Dalrilor.iOS.Instruments.Managed.MobileImageMounter;
using Dalrilor.iOS.Instruments.Managed.Syslog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.XcuiTest;
using System.IO;
using Dalrilor.Devices.iOS;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Opens clients for device services. Each call creates its own muxer client and disposes it
    /// once the service client has been created. Only the service client is returned to the caller.
    /// </summary>
    public class ManagedContext : IManagedContext
    {
        /// <summary>
        /// Never null, because the factory constructor rejects null and the parameterless one
        /// supplies NullLoggerFactory.Instance. It builds the MuxerDeviceClient logger in
        /// CreateMuxerDeviceClient and is passed to DiagnosticsRelayClient.Create, the only service
        /// client here that receives it.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Chains to the factory constructor with NullLoggerFactory.Instance, so a context built
        /// this way writes no log output but still holds a non-null factory.
        /// </summary>
        public ManagedContext()
            : this (NullLoggerFactory.Instance)
        {
        }

        /// <summary>
        /// Host and port used for TCP access to the muxer. They are read each time a muxer client
        /// is created, so changes apply to later connections only.
        /// </summary>
        public string MuxerHost { get; set; } = "127.0.0.1";

        /// <summary>
        /// Starts at MuxerDeviceClient.DefaultMuxerPort. No range check is made here, and the value
        /// reaches the MuxerDeviceClient constructor unchanged.
        /// </summary>
        public int MuxerPort { get; set; } = MuxerDeviceClient.DefaultMuxerPort;

        /// <summary>
        /// A null factory throws ArgumentNullException at construction, so no later method has to
        /// check the field.
        /// </summary>
        public ManagedContext(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Passed to every new MuxerDeviceClient, along with the host and port above.
        /// </summary>
        public bool ForceTcp { get; set; }

        /// <summary>
        /// Returns a new client on every call and never caches one. The caller owns it and must
        /// dispose it, as every connect method here does with a using block. The logger is created
        /// per call from the shared factory.
        /// </summary>
        public virtual IMuxerDeviceClient CreateMuxerDeviceClient()
        {
            // Virtual, so a subclass can supply a different muxer client to all connect methods.
            return new MuxerDeviceClient(this.ForceTcp, MuxerHost, MuxerPort, loggerFactory.CreateLogger<MuxerDeviceClient>());
        }

        /// <summary>
        /// Virtual and also called by ConnectToEnergyLogClient, so an override changes how that
        /// method reaches lockdown as well. The string overload does not route through it.
        /// </summary>
        public virtual async Task<ILockdownClient> ConnectToLockdown(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The muxer client is disposed when this method returns. The lockdown client is the
            // only object handed back.
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                // Awaited inside the using block, so the muxer client is disposed only after
                // Connect has finished. Returning the task without awaiting it would dispose the
                // muxer while the connection was still being made.
                return await LockdownClient.Connect(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Connects to Lockdown service of iOS.
        /// </summary>
        /// <param name="deviceId">
        /// The ID of the device to which to connect.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" />  that can may be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}" /> that, when completed, returns an <see cref="ILockdownClient" /> that
        /// can be used to communicate with the <c>com.apple.mobile.lockdown</c> service running on the iOS
        /// device whose ID is <paramref name="deviceId"/>.
        /// </returns>
        public async Task<ILockdownClient> ConnectToLockdown(string deviceId, CancellationToken cancellationToken)
        {
            // An empty ID also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException(nameof(deviceId));
            }
            
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                // The device is looked up and connected through the same muxer client, which is
                // disposed only after both steps.
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                // LockdownClient.Connect is called directly rather than through
                // ConnectToLockdown(IMuxerDevice), so an override of that virtual method is not
                // used for calls made with a device ID.
                return await LockdownClient.Connect(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The logger factory is passed through here, so the relay client logs through the same
        /// factory as the muxer clients. A context built without one gives it
        /// NullLoggerFactory.Instance.
        /// </summary>
        public async Task<DiagnosticsRelayClient> ConnectToDiagnosticRelay(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await DiagnosticsRelayClient.Create(muxer, device, this.loggerFactory, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ImageMounterClient> ConnectToImageMounter(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await ImageMounterClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// ConnectToLockdown(string) rejects null and empty IDs before any muxer is made. Here the
        /// ID goes to GetDevice as given, and the device check happens in the overload that
        /// follows.
        /// </summary>
        public async Task<ImageMounterClient> ConnectToImageMounter(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                // The device overload opens a second muxer client of its own. The one used for the
                // lookup stays open until that call completes.
                return await ConnectToImageMounter(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Looks the device up and delegates to the device overload, which opens its own muxer
        /// client and returns the client through ISpringBoardClient.
        /// </summary>
        public async Task<ISpringBoardClient> ConnectToSpringBoard(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToSpringBoard(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the client through the ISpringBoardClient interface, while some other device
        /// overloads here return the concrete client type.
        /// </summary>
        public async Task<ISpringBoardClient> ConnectToSpringBoard(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await SpringBoardClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The result comes from the device overload below, so it has already been through both
        /// Create and Connect when this returns.
        /// </summary>
        public async Task<IScreenshotClient> ConnectToScreenshotr(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToScreenshotr(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only null is rejected before the muxer is created. An empty ID goes on to GetDevice,
        /// whereas ConnectToLockdown(string) rejects it too.
        /// </summary>
        public async Task<IEnergyLogClient> ConnectToEnergyLogClient(string deviceId, CancellationToken cancellationToken)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToEnergyLogClient(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the whole energy-log path. Two muxer clients are open
        /// during the call: the one created here, and the one ConnectToLockdown builds and disposes
        /// for the lockdown client.
        /// </summary>
        public virtual async Task<IEnergyLogClient> ConnectToEnergyLogClient(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                // Declared inside the muxer using block, so the lockdown client is disposed first
                // and the muxer client after it. Both are disposed only once
                // EnergyLogClient.Create has completed.
                using (ILockdownClient lockdown = await ConnectToLockdown(device, cancellationToken).ConfigureAwait(false))
                {
                    // Energy logging needs the device build version. It is read inside a short
                    // lockdown session that is stopped before the energy client is created.
                    AppleVersion? finalVersion = null;

                    await lockdown.StartSession(cancellationToken).ConfigureAwait(false);
                    string version = await lockdown.GetBuildVersion(cancellationToken).ConfigureAwait(false);
                    await lockdown.StopSession(cancellationToken).ConfigureAwait(false);
                    // Parsing happens after StopSession, so a build version that cannot be parsed
                    // fails only after the session has already ended.
                    finalVersion = AppleVersion.Parse(version);

                    // The lockdown client is disposed once this returns. The energy client gets
                    // only the muxer, the device and the parsed version.
                    return await EnergyLogClient.Create(muxer, device, finalVersion, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// ScreenshotClient.Create returns the concrete type, which makes Connect callable before
        /// the value is returned as IScreenshotClient.
        /// </summary>
        public async Task<IScreenshotClient> ConnectToScreenshotr(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                ScreenshotClient finalClient = await ScreenshotClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);

                // Unlike the other services, the screenshot client needs an explicit Connect after
                // Create before it is returned.
                await finalClient.Connect(cancellationToken).ConfigureAwait(false);
                // The client is handed back only after Connect completes, and the muxer client is
                // disposed on the way out.
                return finalClient;
            }
        }

        /// <summary>
        /// If GetDevice gives back null, the device overload's null check throws
        /// ArgumentNullException before a second muxer client is created.
        /// </summary>
        public async Task<InstallationProxyClient> ConnectToInstallationProxy(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await this.ConnectToInstallationProxy(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The installation proxy client is created straight from the muxer client and device, with
        /// no lockdown session or version lookup first.
        /// </summary>
        public async Task<InstallationProxyClient> ConnectToInstallationProxy(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await InstallationProxyClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This overload and ConnectToCrashReportCopy return the same AfcClient type. Only the
        /// service name given to AfcClient.Create differs between them.
        /// </summary>
        public async Task<AfcClient> ConnectToAfc(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToAfc(device, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<AfcClient> ConnectToAfc(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                // No service name is passed, so AfcClient.Create picks the service itself.
                // ConnectToCrashReportCopy uses the overload that takes a name.
                return await AfcClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The same token is used for the lookup and for the client creation in the device
        /// overload, so one cancellation stops either step.
        /// </summary>
        public async Task<SyslogClient> ConnectToSyslog(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToSyslog(device, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<SyslogClient> ConnectToSyslog(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await SyslogClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<HouseArrestClient> ConnectToHouseArrest(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToHouseArrest(device, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<HouseArrestClient> ConnectToHouseArrest(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await HouseArrestClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Calls the device overload, so its device null check runs before a second muxer client is
        /// created.
        /// </summary>
        public async Task<InstrumentsClient> ConnectToInstruments(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await this.ConnectToInstruments(device, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<InstrumentsClient> ConnectToInstruments(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await InstrumentsClient.Create(muxer, device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Routes to the device overload, which returns an AfcClient bound to the crash-report
        /// service name.
        /// </summary>
        public async Task<AfcClient> ConnectToCrashReportCopy(string deviceId, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(deviceId, cancellationToken).ConfigureAwait(false);
                return await ConnectToCrashReportCopy(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The service name is a fixed literal. Changing it points this method at a different
        /// device service while it still returns an AfcClient.
        /// </summary>
        public async Task<AfcClient> ConnectToCrashReportCopy(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                // Crash reports use the AFC protocol under a different service name. That is why
                // this returns an AfcClient rather than a dedicated type.
                return await AfcClient.Create(muxer, device, "com.apple.crashreportcopymobile", cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The iOS and XCTest versions come from the caller and are passed through unchanged.
        /// Nothing here reads them from the device, unlike ConnectToEnergyLogClient, which asks
        /// lockdown for the build version.
        /// </summary>
        public async Task<IXcuiTestController> ConnectToXcuiTestController(string udid, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestControllerEventSink sink, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(udid, cancellationToken).ConfigureAwait(false);
                return await this.ConnectToXcuiTestController(device, iosVersion, xctestVersion, sink, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The sink goes to XcuiTestController.Create as given and is not checked here. Only the
        /// device is validated.
        /// </summary>
        public async Task<IXcuiTestController> ConnectToXcuiTestController(IMuxerDevice device, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestControllerEventSink sink, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await XcuiTestController.Create(muxer, device, iosVersion, xctestVersion, sink, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Follows the controller overload above but builds an XCUITest client, which takes a
        /// client event sink instead of a controller one.
        /// </summary>
        public async Task<IXcuiTestClient> ConnectToXcuiTestClient(string udid, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestClientEventSink sink, CancellationToken cancellationToken)
        {
            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                MuxerDevice device = await muxer.GetDevice(udid, cancellationToken).ConfigureAwait(false);
                return await this.ConnectToXcuiTestClient(device, iosVersion, xctestVersion, sink, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<IXcuiTestClient> ConnectToXcuiTestClient(IMuxerDevice device, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestClientEventSink sink, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (IMuxerDeviceClient muxer = this.CreateMuxerDeviceClient())
            {
                return await XcuiTestClient.Create(muxer, device, iosVersion, xctestVersion, sink, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
