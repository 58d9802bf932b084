/*
 * Installs a rotation-reporting APK when it is absent, then runs it through app_process in a
 * long-lived shell command whose integer output lines feed Rotation. Start launches RunLoop and
 * returns once the first rotation is parsed or the loop ends; Stop cancels the loop through the
 * token source that Start created. A non-null runLoop marks a running watcher and makes Start and
 * Stop calls alternate.
 */
using Nito.AsyncEx;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Android;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.Mini
{
    internal class RotationWatcher : IRotationWatcher
    {
        private const string InstallationDirectory = "/data/local/tmp/dalrilor/rotationwatcher";

        /// <summary>
        /// Null until an output line parses; writes go through Rotation, so the event fires only on
        /// a change.
        /// </summary>
        private int? rotation;

        private CancellationTokenSource cancellationTokenSource;

        private Task runLoop;

        private IAndroidDeviceProvider deviceProvider;

        private AsyncManualResetEvent startEvent = new AsyncManualResetEvent(false);

        public RotationWatcher(IDevice device, IDeviceProvider deviceProvider)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (!(deviceProvider is IAndroidDeviceProvider androidDeviceProvider))
            {
                throw new ArgumentOutOfRangeException(nameof(device));
            }

            this.Device = device;
            this.deviceProvider = androidDeviceProvider;
        }

        public event EventHandler RotationChanged;

        public IDevice Device { get; private set; }

        public int? Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                // Nullable comparison, so moving from null to 0 counts as a change.
                if (this.rotation != value)
                {
                    this.rotation = value;
                    this.OnRotationChanged();
                }
            }
        }

        public void Install()
        {
            // Blocks on the installed-applications query and skips installation when the package
            // is already present.
            if (this.deviceProvider.GetInstalledApplications(this.Device, CancellationToken.None).GetAwaiter().GetResult().Any(a => string.Equals(a.AppId, "jp.co.welbelia.stf.rotationwatcher")))
            {
                return;
            }

            using (Stream resourceStream = EmbeddedResources.RotationWatcher)
            using (ApkPackage package = new ApkPackage(resourceStream, true))
            {
                this.deviceProvider.Install(this.Device, package, Guid.NewGuid(), DateTime.Now, null);
            }
        }

        public async Task Start()
        {
            if (this.runLoop != null)
            {
                throw new InvalidOperationException("You must first stop the rotation watcher before you can start it.");
            }

            // Reset before the loop starts so a signal left from an earlier run cannot end the
            // wait at once.
            this.startEvent.Reset();
            this.cancellationTokenSource = new CancellationTokenSource();
            this.runLoop = this.RunLoop(this.cancellationTokenSource.Token);

            // Wait until we retrieve the first rotation, or until the run loop ends without one.
            Task startTask = this.startEvent.WaitAsync();
            // When the loop finishes first, for instance because the shell command exited or
            // threw, runLoop is cleared so Start can be retried, and awaiting it rethrows any
            // exception.
            if (await Task.WhenAny(startTask, this.runLoop).ConfigureAwait(false) != startTask)
            {
                Task endedLoop = this.runLoop;
                this.runLoop = null;
                await endedLoop.ConfigureAwait(false);
            }
        }

        public async Task Stop()
        {
            if (this.runLoop == null)
            {
                throw new InvalidOperationException("You must first start the rotation watcher before you can stop it.");
            }

            this.cancellationTokenSource.Cancel();

            try
            {
                // Cancellation surfaces as TaskCanceledException and is swallowed; any other
                // exception propagates and leaves runLoop set.
                await this.runLoop.ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
            }

            this.runLoop = null;
        }

        protected void OnRotationChanged()
        {
            this.RotationChanged?.Invoke(this, EventArgs.Empty);

            // Any rotation change also releases a pending Start.
            this.startEvent.Set();
        }

        private async Task RunLoop(CancellationToken cancellationToken)
        {
            var provider = this.deviceProvider;

            string pmPathOutput = await provider.ExecuteShellCommand(this.Device, "pm path jp.co.welbelia.stf.rotationwatcher", cancellationToken).ConfigureAwait(false);
            // Output like "package:/data/app/x/base.apk" splits on colons into two parts, and part
            // 1 is the path; output with no colon makes this index throw.
            string devicePath = pmPathOutput.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
            devicePath = devicePath.Trim();

            // Start the live feed:
            string command = "export CLASSPATH=\"" + devicePath + "\"; " + $"exec app_process /system/bin jp.co.welbelia.stf.rotationwatcher.RotationWatcher";
            // Lasts until cancellation or process exit, handing each output line to
            // ParseRotationOutput.
            await provider.ExecuteShellCommand(this.Device, command, this.ParseRotationOutput, cancellationToken).ConfigureAwait(false);
        }

        private void ParseRotationOutput(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }

            // Blank or non-integer lines are ignored; "90" becomes 90.
            if (!int.TryParse(line, out int rotation))
            {
                return;
            }

            // Set before assigning, so a restarted watcher whose value equals the stored one still
            // releases Start.
            this.startEvent.Set();
            this.Rotation = rotation;
        }
    }
}
