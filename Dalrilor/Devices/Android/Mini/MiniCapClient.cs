namespace Dalrilor.Devices.Android.Mini
{
    using Dalrilor.Common;
    using Dalrilor.Common.IO;
    using Dalrilor.Common.Zip;
    using Dalrilor.Devices.Android;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.Android;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an Android device running minicap, which allows Dalrilor to obtain a screenshot
    /// and feature from a device at a relatively high rate.
    /// </summary>
    /// <remarks>
    /// <para>
    /// In order to use minicap on an Android device, two conditions must be met:
    /// - You must have a device running Android SDK 16 or above on the same PC as Dalrilor is running.
    /// - The device must support the compressing the frames.
    /// </para>
    /// <para>
    /// For more information on minicap, see
    /// <see href="https://github.com/openstf/minicap" />,
    /// <see href="https://github.com/openstf/minicap/issues/90" />,
    /// and <see href="https://github.com/openstf/minicap/issues/93" />
    /// </para>
    /// </remarks>
    /// <seealso cref="ScreenshotClient" />
    internal class MiniCapClient : IMiniCapClient
    {
        /// <summary>
        /// The minicap version number.
        /// </summary>
        private const string MiniCapVersion = "2.3.0";

        /// <summary>
        /// The directory on the Android device to which minicap is to be installed.
        /// </summary>
        private const string MiniCapDirectory = "/data/local/tmp/dalrilor/minicap/" + MiniCapVersion;

        /// <summary>
        /// A lock object which protects access to the <see cref="screenshot"/>. It is a
        /// reader/writer lock, because multiple users can call <see cref="TakeScreenshot"/>
        /// (or <see cref="ScreenshotClient.TakeScreenshot(Stream)"/>) simultaneously, but
        /// we must not overwrite the <see cref="screenshot"/> while another thread is reading it.
        /// </summary>
        private readonly ReaderWriterLockSlim screenshotLock = new ReaderWriterLockSlim();

        /// <summary>
        /// A lock object which protects access to the <see cref="clientCount"/>.
        /// </summary>
        private readonly object clientCountLock = new object();

        /// <summary>
        /// The <see cref="EndPoint" /> which represents the MiniCap server running on the device.
        /// </summary>
        private EndPoint endPoint;

        /// <summary>
        /// Provides a stream through which MiniCap can send us screenshots.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// A byte array which holds the bytes for a single frame.
        /// </summary>
        private byte[] screenshot;

        /// <summary>
        /// A task which represents the method that listens for new frames.
        /// </summary>
        private Task runLoop;

        /// <summary>
        /// A signal that is triggered when the first frame is received from MiniCap.
        /// </summary>
        private AsyncManualResetEvent firstImageReceived = new AsyncManualResetEvent(false);

        /// <summary>
        /// A value indicating whether <see cref="MiniCapClient"/> is currently trying to reconnect.
        /// </summary>
        private bool shouldReconnect = true;

        /// <summary>
        /// Used to cancel long-running tasks if the client is shut down.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Holds a value indicating whether the current object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Keeps track of the number of <see cref="DalrilorManager"/>s are using this <see cref="MiniCapClient"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Multiple <see cref="DalrilorManager"/>s can be linked to a single <see cref="MiniCapClient"/> object,
        /// and vice versa, because MiniCapClient objects can cached and be reused between different instances of
        /// <see cref="DalrilorManager"/>s.
        /// </para>
        /// <para>
        /// The <see cref="IRawScreenshotFeed"/> is a wrapper around the <see cref="MiniCapClient"/> and is returned
        /// to the consumer of the screenshot feed. Multiple feeds can access the same <see cref="MiniCapClient" />
        /// and <see cref="DalrilorManager"/>.
        /// </para>
        /// </remarks>
        private int clientCount;

        /// <summary>
        /// The <see cref="IAndroidDeviceProvider"/> used to communicate with the device.
        /// </summary>
        private IAndroidDeviceProvider deviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniCapClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The device on which minicap is to be invoked.
        /// </param>
        /// <param name="watcher">
        /// A <see cref="IRotationWatcher"/> which monitors rotation changes on the device.
        /// </param>
        public MiniCapClient(IDevice device, IDeviceProvider deviceProvider, IRotationWatcher watcher)
        {
            // The device and the watcher are required. The provider must be an
            // IAndroidDeviceProvider because installing, starting and forwarding all use
            // Android-only members. A null provider also fails the type test, so it raises
            // ArgumentOutOfRangeException rather than ArgumentNullException.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (watcher == null)
            {
                throw new ArgumentNullException(nameof(watcher));
            }

            if (!(deviceProvider is IAndroidDeviceProvider androidDeviceProvider))
            {
                throw new ArgumentOutOfRangeException(nameof(device));
            }

            this.Device = device;
            this.deviceProvider = androidDeviceProvider;
            this.Watcher = watcher;

            // We need to re-initialize everything if the rotation of the device changes.
            this.Watcher.RotationChanged += this.OnRotationChanged;
        }

        /// <summary>
        /// An event fired when a new screenshot is received.
        /// </summary>
        public event EventHandler ScreenshotReceived;

        /// <summary>
        /// Gets a signal that is set when minicap has reported its process ID or an error.
        /// </summary>
        public AsyncManualResetEvent StartEvent { get; } = new AsyncManualResetEvent(false);

        /// <summary>
        /// Gets a <see cref="TaskCompletionSource{TResult}"/> which completes when the client
        /// has connected to minicap.
        /// </summary>
        public TaskCompletionSource<bool> Connected { get; } = new TaskCompletionSource<bool>();

        /// <summary>
        /// Gets a value indicating whether the current object has been disposed.
        /// </summary>
        /// <value>
        /// A value indicating whether the current object has been disposed.
        /// </value>
        public bool Disposed => disposed;

        /// <summary>
        /// Gets the device to observe.
        /// </summary>
        /// <value>
        /// The device to observe.
        /// </value>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets an object which monitors rotation changes on the device.
        /// </summary>
        public IRotationWatcher Watcher { get; private set; }

        /// <summary>
        /// Gets the current width of the observed device. On some devices, you can select
        /// whether to display the device in landscape or portrait mode. This property returns
        /// the width after rotation.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the current height of the observed device. On some devices, you can select
        /// whether to display the device in landscape or portrait mode. This property returns
        /// the height after rotation.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the rotation of the device. The <see cref="Width"/> and <see cref="Height"/>
        /// are already rotated using this property, so you only need to use this property to
        /// know if how much you need to rotate the display. This property is set to values such
        /// as 0, 90, and 180.
        /// </summary>
        public int Rotation { get; private set; }

        /// <summary>
        /// Gets the most recent screenshot that was sent by minicap. To access the <see cref="Screenshot"/>
        /// property, you must call <see cref="ReaderWriterLockSlim.EnterReadLock"/> on the <see cref="screenshotLock"/>
        /// object. You may only access the <see cref="Screenshot"/> property between the calls to
        /// <see cref="ReaderWriterLockSlim.EnterReadLock"/> and <see cref="ReaderWriterLockSlim.ExitReadLock"/>.
        /// </summary>
        public byte[] Screenshot
        {
            get
            {
                // Callers must hold the read lock for the whole time they use the array. The array
                // is reused and only grows, so it can be longer than the current frame, and only
                // the first ScreenshotSize bytes are valid. For example, a 300000-byte frame
                // followed by a 200000-byte frame leaves a 300000-byte array with ScreenshotSize
                // at 200000.
                if (!screenshotLock.IsReadLockHeld)
                {
                    throw new InvalidOperationException($"You must acquire a read lock on the {nameof(ScreenshotLock)} before you can access the {nameof(Screenshot)} property");
                }

                return screenshot;
            }
        }

        /// <summary>
        /// Gets a lock object which protects access to the <see cref="Screenshot"/>. It is a
        /// reader/writer lock, because multiple users can call <see cref="TakeScreenshot"/>
        /// (or <see cref="ScreenshotClient.TakeScreenshot(Stream)"/>) simultaneously, but
        /// we must not overwrite the <see cref="screenshot"/> while another thread is reading it.
        /// </summary>
        public ReaderWriterLockSlim ScreenshotLock
        {
            get
            {
                return this.screenshotLock;
            }
        }

        /// <summary>
        /// Gets the size of the <see cref="Screenshot"/> that was most recently received from
        /// minicap.
        /// </summary>
        public int ScreenshotSize { get; private set; }

        /// <summary>
        /// The process ID of minicap on the Android device.
        /// </summary>
        public int Pid { get; private set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string Error { get; private set; }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Installs minicap on the device.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The device is not running API level 16 (Android 4.1, Jelly Bean) or above.
        /// </exception>
        public void Install()
        {
            this.EnsureNotDisposed();

            MiniCapEventSource.Instance.Installing(this.Device.SerialNumber);

            // The ABI string names the top-level folder inside the embedded archive, so an ABI
            // with no folder there makes the entry lookup below fail.
            string architecture = this.deviceProvider.GetProperty(this.Device, "ro.product.cpu.abi");
            // int.Parse throws FormatException if the property comes back empty or non-numeric.
            int sdkLevel = int.Parse(this.deviceProvider.GetProperty(this.Device, "ro.build.version.sdk"));

            if (sdkLevel < 16)
            {
                MiniCapEventSource.Instance.InstallFailedInvalidSdkLevel(this.Device.SerialNumber, sdkLevel);
                throw new NotSupportedException($"The MiniCap client requires at least SDK version 16, but your device is running SDK {sdkLevel}");
            }

            // minicap doesn't have builds for API level 29 or 30,
            // but code for it is already available so just use
            // the build for Android Pie. See
            // https://github.com/openstf/minicap/blob/5fed5730d77be11b6b433dd06596d6653b257fda/jni/minicap/JpgEncoder.cpp
            if (sdkLevel > 28)
            {
                // The level is used only to pick the library folder, so for example level 30 loads
                // android-28/minicap.so.
                sdkLevel = 28;
            }

            // if MiniCap is already installed, don't install it again.
            // This is one of the first things that people try if
            // something goes wrong, but this is an expensive operation
            // and is almost certainly not needed.

            if (this.deviceProvider.FileExists(this.Device, $"{MiniCapDirectory}/minicap") &&
                this.deviceProvider.FileExists(this.Device, $"{MiniCapDirectory}/minicap.so"))
            {
                // Both files must be present to skip the install. If only one exists, both are
                // pushed again and overwritten. The install directory contains the version, so a
                // different version installs into its own folder.
                MiniCapEventSource.Instance.InstallSkippedAlreadyInstalled(this.Device.SerialNumber);
                return;
            }

            // Create the directory
            deviceProvider.CreateDirectory(this.Device, MiniCapDirectory, "0777");

            using (Stream imageStream = Devices.EmbeddedResources.MiniCap)
            {
                using (IZipArchive archive = ZipArchiveFactory.Open(imageStream, true))
                {
                    // The archive layout is "<abi>/bin/minicap" for the executable and
                    // "<abi>/lib/android-<level>/minicap.so" for the library.
                    string pathOfBinary = architecture + "/bin/minicap";

                    using (Stream binaryStream = archive.GetEntryStream(pathOfBinary, EntryOpenOptions.None))
                    {
                        // Octal 0777 is 511 decimal, which makes the binary executable by the
                        // shell user.
                        deviceProvider.PushFile(this.Device, binaryStream, $"{MiniCapDirectory}/minicap", Convert.ToInt32("0777", 8));
                    }

                    string pathOfObject = string.Format("{0}/lib/android-{1}/minicap.so", architecture, sdkLevel);

                    using (Stream objectStream = archive.GetEntryStream(pathOfObject, EntryOpenOptions.None))
                    {
                        // Octal 0444 is 292 decimal, so the library is read-only. It only needs to
                        // be loadable through LD_LIBRARY_PATH.
                        deviceProvider.PushFile(this.Device, objectStream, $"{MiniCapDirectory}/minicap.so", Convert.ToInt32("0444", 8));
                    }
                }
            }

            MiniCapEventSource.Instance.InstallCompleted(this.Device.SerialNumber);
        }

        /// <summary>
        /// Start the screenshot grabber.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to
        /// cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Start(CancellationToken cancellationToken)
        {
            // Nothing here resets runLoop, so an instance can be started only once. A second Start
            // throws even after Stop.
            this.EnsureNotDisposed();

            if (this.runLoop != null)
            {
                throw new InvalidOperationException("The minicap client is already running.");
            }

            // Start minicap running on the device, if necessary.
            this.cancellationTokenSource = new CancellationTokenSource();
            // The loop is not awaited. It keeps running in the background, and its own catch block
            // handles connection failures instead of Start.
            this.runLoop = this.RunLoop(this.cancellationTokenSource.Token);

            // A fully received frame releases this wait. If the loop gives up, it records the
            // error and releases the wait as well.
            await this.firstImageReceived.WaitAsync(cancellationToken).ConfigureAwait(false);

            // In case cancellation is requested, respect it.
            cancellationToken.ThrowIfCancellationRequested();

            // Throw an exception in case an error was encountered while minicap
            // was starting.
            if (this.Error != null)
            {
                throw new MiniException(this.Error);
            }
        }

        /// <summary>
        /// Stops the screenshot grabber.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to
        /// cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Stop(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (this.runLoop == null)
            {
                throw new InvalidOperationException("You must first start the minicapclient before you can stop it.");
            }

            // The loop's token is cancelled before the kill so the loop sees cancellation instead
            // of treating the closed stream as an error to retry.
            this.cancellationTokenSource.Cancel();

            // Kill minicap on the device
            MiniCapEventSource.Instance.StoppingMinicap(Device.SerialNumber, this.Pid);
            // Pid is the value from the last header or console line. It is 0 or -1 if no process
            // was started.
            await deviceProvider.ExecuteShellCommand(this.Device, $"kill {this.Pid}", cancellationToken).ConfigureAwait(false);
            MiniCapEventSource.Instance.StoppedMinicap(Device.SerialNumber, this.Pid);
        }

        /// <summary>
        /// Registers a new client for this instance of the <see cref="MiniCapClient"/> class.
        /// </summary>
        public void Register()
        {
            // Each MiniCapRawScreenshotFeed calls this once in its constructor and Unregister once
            // in its Dispose.
            lock (clientCountLock)
            {
                clientCount++;
            }
        }

        /// <summary>
        /// Unregisters a client for this instance of the <see cref="MiniCapClient"/> class.
        /// </summary>
        public void Unregister()
        {
            // When the count reaches zero the client disposes itself, and any later Start or Stop
            // throws ObjectDisposedException.
            lock (clientCountLock)
            {
                clientCount--;
            }

            if (clientCount == 0)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Disposal closes the stream and stops the watcher. It does not cancel the loop's
            // token or kill the device process; Stop does those.
            this.Dispose(true);
        }

        /// <summary>
        /// Creates a <see cref="Stream"/> which can be used to communicate
        /// with minicap.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to
        /// cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which, when executed, returns the newly created
        /// <see cref="Stream"/>.
        /// </returns>
        public virtual async Task<Stream> CreateNetworkStream(CancellationToken cancellationToken)
        {
            // Always IPv4 TCP, because the endpoint comes from port forwarding on the local
            // machine.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            MiniCapEventSource.Instance.ConnectingToMinicap(this.Device.SerialNumber);
            // This ConnectAsync overload takes no token, so cancellation is only checked once the
            // connect has finished.
            await socket.ConnectAsync(endPoint.GetHost(), endPoint.GetPort()).ConfigureAwait(false);

            // In case cancellation is requested, respect it.
            cancellationToken.ThrowIfCancellationRequested();

            // The stream owns the socket (true), so disposing the stream also closes the socket.
            return new NetworkStream(socket, true);
        }

        /// <summary>
        /// Attempts to find the process ID of a running minicap process on the device.
        /// </summary>
        /// <returns>
        /// The process ID of the running minicap process, or <c>0</c> if no minicap
        /// process could be found.
        /// </returns>
        internal int SearchMiniCapProcessId()
        {
            // The list of processes, pretty much in the format of "ps".
            var processes = this.deviceProvider.ListProcesses(this.Device);

            // Figure out if minicap is already running, and get its PID.
            var minicapProcess = processes.Where(p => p.Name.EndsWith("minicap", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            // A match is the first process whose name ends in "minicap", ignoring case, so
            // path-qualified names also match. The value 0 means no match; -1 is used separately
            // for a start error.
            if (minicapProcess == null)
            {
                return 0;
            }
            else
            {
                return minicapProcess.ProcessId;
            }
        }

        /// <summary>
        /// Kills any (zombie or otherwise) minicap processes that are running on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to
        /// cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        internal async Task KillMiniCapProcesses(CancellationToken cancellationToken)
        {
            // Processes are killed one at a time until no minicap process is left, so several
            // stale copies are all removed before a new one starts.
            MiniCapEventSource.Instance.StoppingAllProcesses(Device.SerialNumber);

            // Pid is overwritten here and ends at 0 once no process remains.
            this.Pid = this.SearchMiniCapProcessId();

            while (this.Pid != 0 && !cancellationToken.IsCancellationRequested)
            {
                MiniCapEventSource.Instance.StoppingMinicap(Device.SerialNumber, this.Pid);
                await deviceProvider.ExecuteShellCommand(this.Device, $"kill {this.Pid}", cancellationToken).ConfigureAwait(false);
                MiniCapEventSource.Instance.StoppedMinicap(Device.SerialNumber, this.Pid);

                // Wait for the process to end
                while (deviceProvider.ListProcesses(this.Device).Any(p => p.ProcessId == this.Pid) && !cancellationToken.IsCancellationRequested)
                {
                    // Task.Delay throws TaskCanceledException on cancellation, which aborts the
                    // surrounding Connect.
                    await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken).ConfigureAwait(false);
                }

                this.Pid = this.SearchMiniCapProcessId();
            }
        }

        /// <summary>
        /// Invokes the <see cref="ScreenshotReceived"/> event.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// An object containing additional event data.
        /// </param>
        protected void OnScreenshotReceived(object sender, EventArgs e)
        {
            this.ScreenshotReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether to dispose managed resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.DisconnectClient();
                    this.DisconnectWatcher();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Ensures the object is not disposed. If the object is disposed, an <see cref="ObjectDisposedException"/>
        /// is thrown.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(MiniCapClient));
            }
        }

        /// <summary>
        /// Connects to the MiniCap on the Android device.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private async Task Connect(CancellationToken cancellationToken)
        {
            // Connected uses TrySet, so only the outcome of the first attempt is recorded. Later
            // reconnects leave it unchanged.
            try
            {
                // The same size is passed as both the real and the virtual screen, so minicap
                // sends frames at full resolution. For example, 1080x1920 at rotation 0 gives "-P
                // 1080x1920@1080x1920/0".
                int virtualWidth = this.Device.Resolution.Width;
                int virtualHeight = this.Device.Resolution.Height;

                // Assumed values of virtualWidth, virtualHeight, orientation
                // These values will be automatically updated once the first frame is received
                // from minicap.
                string virtualScreen = $"-P {virtualWidth}x{virtualHeight}@{virtualWidth}x{virtualHeight}/{this.Watcher.Rotation}";

                // LD_LIBRARY_PATH lets the binary load the minicap.so that Install pushed, so
                // Install must have run before any connect.
                string command = $"LD_LIBRARY_PATH={MiniCapDirectory} {MiniCapDirectory}/minicap {virtualScreen}";

                // The old stream is closed before the old process is killed, so no read is left on
                // a dying socket.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                // Kill any existing MiniCap processes, if they exist.
                await this.KillMiniCapProcesses(cancellationToken).ConfigureAwait(false);

                // Error and Pid are cleared before launch so values from an earlier attempt cannot
                // satisfy the checks below.
                this.Error = null;
                this.Pid = 0;

                // The event is reset so a signal from the previous process cannot end the wait at
                // once.
                this.StartEvent.Reset();

                MiniCapEventSource.Instance.StartingMinicap(Device.SerialNumber, command);
                // This call is not awaited because the shell command lasts as long as minicap
                // runs. Its output arrives on the callback, which sets StartEvent.
                deviceProvider.ExecuteShellCommand(
                    this.Device,
                    command,
                    (s) => OnMiniCapConsoleOutputReceived(s),
                    cancellationToken);

                TimeSpan timeout = TimeSpan.FromSeconds(5);
                var timeoutTask = Task.Delay(timeout);
                Task startTask = this.StartEvent.WaitAsync(cancellationToken);

                // WhenAny does not throw. A cancelled startTask counts as completed and is caught
                // by ThrowIfCancellationRequested below.
                await Task.WhenAny(timeoutTask, startTask).ConfigureAwait(false);

                if (!startTask.IsCompleted)
                {
                    throw new TimeoutException($"Minicap failed to start on the '{Device.SerialNumber}' device within the alotted timeout of {timeout}.");
                }

                // In case cancellation is requested, respect it.
                cancellationToken.ThrowIfCancellationRequested();

                // Pid is -1 only after an "ERROR:" console line.
                if (this.Pid == -1)
                {
                    MiniCapEventSource.Instance.StartingMinicapFailed(Device.SerialNumber);
                    throw new MiniException("The MiniCap server failed to start properly.");
                }

                MiniCapEventSource.Instance.StartedMinicap(Device.SerialNumber);

                // Forward MiniCap to the local computer
                endPoint = await deviceProvider.StartPortForwarding(this.Device, "localabstract:minicap").ConfigureAwait(false);

                // Open a stream to read the data sent by minicap
                stream = await this.CreateNetworkStream(cancellationToken).ConfigureAwait(false);

                // The first bytes minicap sends are a fixed-size banner matching MiniCapHeader's
                // layout. Its own size field is compared with this value below.
                int size = Marshal.SizeOf<MiniCapHeader>();
                byte[] bytes = new byte[size];

                int totalBytesRead = 0;
                int retryCount = 0;

                // MiniCap is sometimes not immediately started, so it can happen that
                // the stream hasn't been initialized yet.
                while (totalBytesRead < size)
                {
                    // Read returns 0 when nothing arrives before the stream ends, and those empty
                    // reads also count toward the retry limit.
                    totalBytesRead += stream.Read(bytes, totalBytesRead, size - totalBytesRead);
                    retryCount++;

                    // After 10 reads without a full header the socket is reopened and the count
                    // starts over. There is no overall limit, so this repeats until the header
                    // arrives or CreateNetworkStream throws.
                    if (retryCount == 10)
                    {
                        stream.Dispose();
                        stream = await this.CreateNetworkStream(cancellationToken).ConfigureAwait(false);
                        retryCount = 0;
                        totalBytesRead = 0;
                    }
                }

                MiniCapHeader header = StructHelper.ByteArrayToStructure<MiniCapHeader>(bytes, false);

                // A size mismatch means the banner layout differs from MiniCapHeader, so no field
                // after this point could be trusted.
                if (header.Size != size)
                {
                    MiniCapEventSource.Instance.ConnectingToMinicapFailedHeaderSize(Device.SerialNumber, header.Size);
                    throw new MiniException($"The server is sending a header of {header.Size}, but a header of {size} was expected");
                }

                if (header.Version != 1)
                {
                    MiniCapEventSource.Instance.ConnectingToMinicapFailedHeaderVersion(Device.SerialNumber, header.Version);
                    throw new MiniException($"The server is running version {header.Version} of the minicap protocol, but only version 1 is supported");
                }

                // For the two Portrait values width and height are swapped. For example, virtual
                // 1080x1920 gives Width 1920 and Height 1080. The Landscape values are used as
                // sent, and any other value keeps the previous Width and Height, which are 0
                // before the first connect.
                switch (header.Orientation)
                {
                    case Orientation.LandscapeUp:
                    case Orientation.LandscapeDown:
                        this.Width = (int)header.VirtualWidth;
                        this.Height = (int)header.VirtualHeight;
                        break;

                    case Orientation.PortraitRight:
                    case Orientation.PortraitLeft:
                        this.Width = (int)header.VirtualHeight;
                        this.Height = (int)header.VirtualWidth;
                        break;
                }

                // Rotation changes only when Quirks equals exactly AlwaysUpright; otherwise it
                // keeps its previous value.
                if (header.Quirks == Quirks.AlwaysUpright)
                {
                    // The raw orientation number times 90 gives degrees, so a value of 3 gives
                    // 270.
                    this.Rotation = (byte)header.Orientation * 90;
                }

                // The PID in the banner replaces the one parsed from the console line.
                this.Pid = (int)header.ProcessPid;

                // This is cleared only after a full handshake. A rotation or a failure sets it
                // again, and the loop reconnects on its next pass.
                this.shouldReconnect = false;
                this.Connected.TrySetResult(true);
                MiniCapEventSource.Instance.ConnectedToMinicap(Device.SerialNumber, this.Pid);
            }
            catch (Exception ex)
            {
                this.Connected.TrySetException(ex);
                throw;
            }
        }

        /// <summary>
        /// Disconnects the <see cref="MiniCapClient"/> from the MiniCap server.
        /// </summary>
        private void DisconnectClient()
        {
            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }

        /// <summary>
        /// Disconnects the <see cref="Watcher"/> from the rotation change events.
        /// </summary>
        private void DisconnectWatcher()
        {
            // This runs from Dispose and also when the loop gives up. Setting Watcher to null
            // makes the second call do nothing.
            if (this.Watcher != null)
            {
                // This blocks the calling thread until the watcher has stopped.
                this.Watcher.Stop().Wait();
                this.Watcher = null;
            }
        }

        /// <summary>
        /// Handles new console output from Minicap. Listens for PID and error messages.
        /// </summary>
        /// <param name="line">
        /// A line of console output written by minicap.
        /// </param>
        private void OnMiniCapConsoleOutputReceived(string line)
        {
            MiniCapEventSource.Instance.MinicapConsoleOutputReceived(Device.SerialNumber, line);

            // For example, "PID:1234" splits into "PID" and "1234". int.Parse allows surrounding
            // spaces, so "PID: 1234" also works.
            if (line.StartsWith("PID:"))
            {
                int pid = int.Parse(line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1]);

                this.Pid = pid;
                this.StartEvent.Set();
            }
            else if (line.StartsWith("ERROR:"))
            {
                // The -1 makes Connect fail, and Error is kept so Start can report the text. Lines
                // without either prefix are only logged.
                this.Pid = -1;
                this.Error = line;
                this.StartEvent.Set();
            }
        }

        /// <summary>
        /// Handles device orientation changes.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// An object containing additional event data.
        /// </param>
        private void OnRotationChanged(object sender, EventArgs e)
        {
            // The reconnect is lazy. It happens on the loop's next pass, after the frame read in
            // progress has finished or failed.
            this.shouldReconnect = true;
        }

        /// <summary>
        /// Attempts to read screenshots from minicap. This method will restart
        /// minicap if reading screenshots fails.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private async Task RunLoop(CancellationToken cancellationToken)
        {
            // Failure times drive the give-up rule in the catch block. At most three are kept.
            Stack<DateTime> failureTimes = new Stack<DateTime>(5);
            byte[] frameSize = new byte[4];

            // One read buffer is reused for every frame and across reconnects.
            byte[] buffer = null;

            while (true)
            {
                try
                {
                    // shouldReconnect starts true, so the first pass always connects.
                    if (this.shouldReconnect)
                    {
                        await this.Connect(cancellationToken).ConfigureAwait(false);
                    }

                    var totalRead = 0;
                    int bytesRead;

                    // Read the frame size. This is a 4 byte integer.
                    while (totalRead < 4 && (bytesRead = await stream.ReadAsync(frameSize, totalRead, 4 - totalRead, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        totalRead += bytesRead;
                    }

                    // Fewer than 4 bytes means ReadAsync returned 0, so the peer closed the stream
                    // partway through a length prefix.
                    if (totalRead < 4)
                    {
                        throw new EndOfStreamException($"An error occurred while reading the screenshot size for device '{Device.SerialNumber}'. Only {totalRead} out of 4 bytes could be read.");
                    }

                    // Get the actual integer out of the byte array.
                    int size = BitConverter.ToInt32(frameSize, 0);

                    // The prefix is read with BitConverter, which uses the host byte order. A
                    // negative value cannot be a frame length.
                    if (size < 0)
                    {
                        throw new InvalidDataException($"An invalid screenshot size of {size} bytes was received for device '{Device.SerialNumber}'.");
                    }

                    // The first buffer is capped at 4096 bytes so that a large announced size is
                    // not allocated before any data arrives.
                    if (buffer == null)
                    {
                        buffer = new byte[Math.Min(size, 4096)];
                    }

                    totalRead = 0;

                    // Grow the buffer as data actually arrives, rather than allocating
                    // the announced size up front.
                    while (totalRead < size)
                    {
                        if (totalRead >= buffer.Length)
                        {
                            // The buffer doubles, with a minimum of 4096 bytes and never beyond
                            // size. For example, size 10000 grows 4096 → 8192 → 10000. The long
                            // math keeps the doubling from overflowing int.
                            Array.Resize(ref buffer, (int)Math.Min(size, Math.Max(buffer.Length * 2L, 4096L)));
                        }

                        // Reads are capped at size so they never consume the next frame's length
                        // prefix, even when the buffer is bigger than this frame.
                        int available = Math.Min(buffer.Length, size) - totalRead;
                        bytesRead = await stream.ReadAsync(buffer, totalRead, available, cancellationToken).ConfigureAwait(false);

                        // A read of 0 means the stream closed. The short count is reported below.
                        if (bytesRead <= 0)
                        {
                            break;
                        }

                        totalRead += bytesRead;
                    }

                    if (totalRead < size)
                    {
                        throw new EndOfStreamException($"An error occurred while reading the screenshot data for device '{Device.SerialNumber}'. Only {totalRead} out of {size} bytes could be read.");
                    }

                    // The write lock is held only for the copy, so readers wait no longer than
                    // that.
                    this.screenshotLock.EnterWriteLock();

                    try
                    {

                        // Make sure the screenshot buffer is of the correct size.
                        // We don't want to allocate a new buffer for each read, or
                        // leave unused memory at the end.
                        if (this.screenshot == null || this.screenshot.Length < size)
                        {
                            // The array only grows, and ScreenshotSize marks how much of it is
                            // valid.
                            this.screenshot = new byte[size];
                        }

                        Buffer.BlockCopy(buffer, 0, this.screenshot, 0, size);
                        this.ScreenshotSize = size;
                    }
                    finally
                    {
                        this.screenshotLock.ExitWriteLock();
                    }

                    this.firstImageReceived.Set();

                    // The event must be raised outside the write lock. Handlers take the read
                    // lock, and ReaderWriterLockSlim's default no-recursion policy throws when a
                    // thread holding the write lock tries that. Handlers run on this loop, so a
                    // slow handler delays the next frame.
                    this.OnScreenshotReceived(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // Every exception ends up here, including cancellation, and it is handled like
                    // a connection failure.
                    MiniCapEventSource.Instance.MinicapErrorOccurred(Device.SerialNumber, ex.Message);
                    this.DisconnectClient();

                    // Remember the time at which this failed happened.

                    // A value of minimum value means that this failure
                    // can safely be ignored.
                    DateTime failureTime = DateTime.MinValue;

                    DateTime now = DateTime.Now;

                    // Example: failures at 0s, 1s and 2s fill the stack. A fourth failure at 2.5s
                    // pops 2s, which is within 3s, so the loop stops. A fourth at 6s pops 2s,
                    // reconnects, and leaves 0s, 1s and 6s.
                    if (failureTimes.Count == 3)
                    {
                        // Once three failures have been recorded, the most
                        // recent one is compared with the current time. If it
                        // happened less than three seconds ago, the client gives up.
                        failureTime = failureTimes.Pop();
                    }

                    failureTimes.Push(DateTime.Now);

                    // DateTime.MinValue is never later than the cutoff, so the first three
                    // failures always lead to a reconnect.
                    if (failureTime > now.Subtract(TimeSpan.FromSeconds(3)))
                    {
                        MiniCapEventSource.Instance.MinicapErrorTreshouldExceeded(Device.SerialNumber);
                        // Giving up stops the watcher and ends the loop task. Nothing here
                        // restarts it.
                        this.DisconnectWatcher();
                        if (this.Error == null)
                        {
                            this.Error = ex.Message;
                        }

                        this.firstImageReceived.Set();
                        break;
                    }

                    this.shouldReconnect = true;
                }
            }
        }
    }
}
