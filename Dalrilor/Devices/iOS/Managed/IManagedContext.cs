/*
 * Declares how clients for the device services are opened. CreateMuxerDeviceClient returns its
 * muxer client synchronously. Every Connect method takes a device identifier or a muxer device
 * plus a cancellation token, and returns a task for the opened client.
 */
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.XcuiTest;
using Dalrilor.iOS.Instruments.Managed;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Dalrilor.iOS.Instruments.Managed.HouseArrest;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using Dalrilor.iOS.Instruments.Managed.MobileImageMounter;
using Dalrilor.iOS.Instruments.Managed.SpringBoardServices;
using Dalrilor.iOS.Instruments.Managed.Syslog;
using Dalrilor.iOS.Instruments.XcuiTest;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Opens clients for the services of a device, through the device muxer.
    /// </summary>
    public interface IManagedContext
    {
        /// <summary>
        /// Creates a client of the device muxer.
        /// </summary>
        IMuxerDeviceClient CreateMuxerDeviceClient();

        /// <summary>
        /// Identifies the device by a string. The next overload takes an IMuxerDevice instead,
        /// which already carries both the DeviceID and the Udid.
        /// </summary>
        Task<ILockdownClient> ConnectToLockdown(string deviceId, CancellationToken cancellationToken);

        Task<ILockdownClient> ConnectToLockdown(IMuxerDevice device, CancellationToken cancellationToken);

        Task<ImageMounterClient> ConnectToImageMounter(string deviceId, CancellationToken cancellationToken);

        Task<ISpringBoardClient> ConnectToSpringBoard(string deviceId, CancellationToken cancellationToken);

        Task<IScreenshotClient> ConnectToScreenshotr(string deviceId, CancellationToken cancellationToken);

        Task<InstallationProxyClient> ConnectToInstallationProxy(string deviceId, CancellationToken cancellationToken);

        Task<SyslogClient> ConnectToSyslog(string deviceId, CancellationToken cancellationToken);

        Task<AfcClient> ConnectToAfc(string deviceId, CancellationToken cancellationToken);

        Task<HouseArrestClient> ConnectToHouseArrest(string deviceId, CancellationToken cancellationToken);

        Task<InstrumentsClient> ConnectToInstruments(string deviceId, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other Connect methods, the XCUITest ones also need the iOS and XCTest
        /// versions and an event sink.
        /// </summary>
        Task<IXcuiTestController> ConnectToXcuiTestController(string udid, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestControllerEventSink sink, CancellationToken cancellationToken);

        /// <summary>
        /// Takes IXcuiTestClientEventSink, a different sink interface from the
        /// IXcuiTestControllerEventSink the controller method above takes.
        /// </summary>
        Task<IXcuiTestClient> ConnectToXcuiTestClient(string udid, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestClientEventSink sink, CancellationToken cancellationToken);
    }
}
