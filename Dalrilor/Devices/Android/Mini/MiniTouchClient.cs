using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Dalrilor.Common;
using Dalrilor.Common.Zip;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Android;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Communicates with minitouch on the device.
    /// </summary>
    internal class MiniTouchClient : IAndroidTouchClient
    {
        /// <summary>
        /// The path to the directory to which the files used by minitouch are installed.
        /// </summary>
        private const string MiniTouchDirectory = "/data/local/tmp/dalrilor/minitouch/1.2.0/";

        /// <summary>
        /// Indicates whether the current <see cref="MiniTouchClient"/> is disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The <see cref="IDeviceProvider"/> that is used to communicate with the device.
        /// </summary>
        private IAndroidDeviceProvider deviceProvider;

        /// <summary>
        /// The <see cref="TcpClient"/> used to communicate with minitouch.
        /// </summary>
        private TcpClient client;

        /// <summary>
        /// The forwarded endpoint used to communicate with minitouch.
        /// </summary>
        private EndPoint endPoint;

        /// <summary>
        /// The <see cref="Stream"/> used to communicate with minitouch.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniTouchClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The device for which to create the <see cref="MiniTouchClient"/>.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> that provides devices to the system.
        /// </param>
        public MiniTouchClient(IDevice device, IDeviceProvider deviceProvider)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException(nameof(device));
            }

            if (deviceProvider == null)
            {
                throw new System.ArgumentNullException(nameof(deviceProvider));
            }

            // The provider must also implement IAndroidDeviceProvider. Any other provider is
            // rejected here, and the exception names the device argument.
            if (!(deviceProvider is IAndroidDeviceProvider androidDeviceProvider))
            {
                throw new System.ArgumentOutOfRangeException(nameof(device));
            }

            this.Device = device;
            this.deviceProvider = androidDeviceProvider;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MiniTouchClient"/> is disposed.
        /// </summary>
        public bool Disposed
        {
            get { return this.disposed; }
        }

        /// <summary>
        /// Gets the device to which this <see cref="MiniTouchClient"/> instance is connected.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets the Android touch protocol that is used to communicate with <see cref="MiniTouchClient"/>.
        /// </summary>
        public IAndroidTouchProtocol Protocol
        {
            get { return this.MiniTouchProtocol; }
        }

        /// <summary>
        /// Set only by Start once the socket is connected, so Protocol is null until the first
        /// successful Start.
        /// </summary>
        private IMiniTouchProtocol MiniTouchProtocol { get; set; }

        /// <summary>
        /// Installs minitouch on the device.
        /// </summary>
        public void Install()
        {
            this.EnsureNotDisposed();
            MiniTouchEventSource.Instance.Installing(this.Device.SerialNumber);

            // The ABI string selects the folder inside the embedded archive from which the binary
            // is taken.
            string abi = this.deviceProvider.GetProperty(this.Device, "ro.product.cpu.abi");
            // int.Parse throws if the property is not a plain integer, so a device with an
            // unreadable SDK level fails before anything is installed.
            int sdk = int.Parse(this.deviceProvider.GetProperty(this.Device, "ro.build.version.sdk"));

            // Devices below SDK 16 are refused before anything is written to the device.
            if (sdk < 16)
            {
                MiniTouchEventSource.Instance.InstallFailedInvalidSdkLevel(this.Device.SerialNumber, sdk);
                throw new System.NotSupportedException(string.Format("The Minitouch client requires at least SDK version 16, but your device is running SDK {0}", sdk));
            }

            // The binary's presence alone counts as installed. The directory name carries a
            // version, so a different version gets a separate folder rather than being skipped.
            if (this.deviceProvider.FileExists(this.Device, "/data/local/tmp/dalrilor/minitouch/1.2.0/minitouch"))
            {
                MiniTouchEventSource.Instance.InstallSkippedAlreadyInstalled(this.Device.SerialNumber);
                return;
            }

            // The directory is created with mode 0777 so the pushed binary and its folder are
            // usable from the device shell.
            this.deviceProvider.CreateDirectory(this.Device, MiniTouchClient.MiniTouchDirectory, "0777");

            using (Stream resourceStream = EmbeddedResources.MiniTouch)
            using (IZipArchive archive = ZipArchiveFactory.Open(resourceStream, true))
            {
                // The archive entry path is "<abi>/bin/minitouch", for example
                // "arm64-v8a/bin/minitouch", so the archive needs one folder for each ABI the
                // device may report.
                string minitouchBin = $"{abi}/bin/minitouch";
                using (Stream minitouchStream = archive.GetEntryStream(minitouchBin, EntryOpenOptions.None))
                {
                    // 0b111_111_111 is octal 777: read, write and execute for owner, group and
                    // others. The shell can only start the binary if it is executable.
                    this.deviceProvider.PushFile(this.Device, minitouchStream, "/data/local/tmp/dalrilor/minitouch/1.2.0/minitouch", 0b111_111_111);
                }
            }

            MiniTouchEventSource.Instance.InstallCompleted(this.Device.SerialNumber);
        }

        /// <summary>
        /// Starts minitouch on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        public async Task Start(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            string command = $"{MiniTouchClient.MiniTouchDirectory}/minitouch";

            // Any previous connection is dropped before the old minitouch process is killed, so
            // the stale socket is never reused.
            if (this.client != null)
            {
                this.client.Dispose();
                this.client = null;
            }

            // Killing every running minitouch first means the socket waited for below belongs to
            // the instance started here.
            await this.KillMiniTouchProcesses(cancellationToken).ConfigureAwait(false);

            MiniTouchEventSource.Instance.StartingMinitouch(this.Device.SerialNumber, command);
            // This call is not awaited. The shell command keeps running as long as minitouch does,
            // and each output line goes to OnMiniTouchConsoleOutputReceived.
            this.deviceProvider.ExecuteShellCommand(this.Device, command, this.OnMiniTouchConsoleOutputReceived, cancellationToken).ConfigureAwait(false);
            MiniTouchEventSource.Instance.StartedMinicap(this.Device.SerialNumber);

            // minitouch listens on the abstract socket "@minitouch". Forwarding only starts after
            // it appears, within the limit of 3000 passed to the provider.
            await this.deviceProvider.WaitForSocketExists(this.Device, "@minitouch", cancellationToken, 3000).ConfigureAwait(false);
            // Forwards a local TCP endpoint to the device's abstract socket. endPoint is the local
            // end that the TcpClient connects to.
            this.endPoint = await this.deviceProvider.StartPortForwarding(this.Device, "localabstract:minitouch").ConfigureAwait(false);

            this.client = new TcpClient();
            MiniTouchEventSource.Instance.ConnectingToMinitouch(this.Device.SerialNumber);
            // WaitAsync lets the token abandon the connect attempt, which ConnectAsync alone does
            // not observe here.
            await this.client.ConnectAsync(this.endPoint.GetHost(), this.endPoint.GetPort()).WaitAsync(cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            this.stream = this.client.GetStream();
            this.MiniTouchProtocol = new MiniTouchProtocol(this.stream);

            // minitouch sends three banner lines in order: "v" (version), "^" (limits), "$" (pid).
            // They must be read in that order. Only version 1 is accepted.
            if (this.MiniTouchProtocol.ReadVersion() != 1)
            {
                throw new System.InvalidOperationException();
            }

            // ReadArguments stores the limits in the protocol. Scheduling calls and coordinate
            // transforms throw or misbehave without them.
            this.MiniTouchProtocol.ReadArguments();
            this.MiniTouchProtocol.ReadPid();
        }

        /// <summary>
        /// Releases all the resources used by the <see cref="MiniTouchClient"/> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Searches for the minitouch process running on the connected device.
        /// </summary>
        /// <returns>
        /// The process id of the minitouch process, or 0 if minitouch is not running on the connected device.
        /// </returns>
        internal int SearchMiniTouchProcessId()
        {
            // Takes the first process whose name ends with "minitouch", ignoring case, or returns
            // 0 when there is none.
            return this.deviceProvider
                .ListProcesses(this.Device)
                .Where(p => p.Name.EndsWith("minitouch", StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault()?.ProcessId ?? 0;
        }

        /// <summary>
        /// Kills all currently running instances of minitouch on the device.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        internal async Task KillMiniTouchProcesses(CancellationToken cancellationToken)
        {
            MiniCapEventSource.Instance.StoppingAllProcesses(this.Device.SerialNumber);

            int pid = this.SearchMiniTouchProcessId();

            // Repeats until no minitouch process is left, so several instances are stopped one at
            // a time. Cancellation may end the loop quietly or surface as an exception from
            // Task.Delay.
            while (pid != 0 && !cancellationToken.IsCancellationRequested)
            {
                MiniTouchEventSource.Instance.StoppingMinitouch(this.Device.SerialNumber, pid);
                await this.deviceProvider.ExecuteShellCommand(this.Device, $"kill {pid}", cancellationToken).ConfigureAwait(false);
                MiniTouchEventSource.Instance.StoppedMinitouch(this.Device.SerialNumber, pid);

                // Polls every 100 ms until the killed pid is gone. Without this wait, the next
                // search could find the same pid and kill it again.
                while (this.deviceProvider.ListProcesses(this.Device).Any(p => p.ProcessId == pid) && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken).ConfigureAwait(false);
                }

                pid = this.SearchMiniTouchProcessId();
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="MiniTouchClient"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether the object is being disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing. The stream is disposed before the client that owns
            // it.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.stream != null)
                    {
                        this.stream.Dispose();
                        this.stream = null;
                    }

                    if (this.client != null)
                    {
                        this.client.Dispose();
                        this.client = null;
                    }
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Throws a <see cref="ObjectDisposedException"/> if the current object
        /// has been disposed.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("MiniCapClient");
            }
        }

        /// <summary>
        /// Each line the shell prints while minitouch runs is logged against the device serial
        /// number.
        /// </summary>
        private void OnMiniTouchConsoleOutputReceived(string line)
        {
            MiniTouchEventSource.Instance.MinitouchConsoleOutputReceived(this.Device.SerialNumber, line);
        }
    }
}
