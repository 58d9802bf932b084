using Dalrilor.Devices.Android.Mini;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Google.Protobuf;
using Jp.Co.Welbelia.Stf.Proto;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.OpenStf
{
    /// <summary>
    /// A connection to the STF service (the socket <c>@stfservice</c>), which reports the rotation
    /// of the screen as <see cref="RotationEvent"/> messages.
    /// </summary>
    internal class StfServiceClient : StfConnection, IStfServiceClient
    {
        private int? rotation;

        private CancellationTokenSource cancellationTokenSource;

        private Task readLoop;

        /// <summary>
        /// Initializes a new instance of the <see cref="StfServiceClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The device on which the service runs.
        /// </param>
        /// <param name="deviceProvider">
        /// The provider of the device.
        /// </param>
        public StfServiceClient(IDevice device, IDeviceProvider deviceProvider)
            : base(device, deviceProvider)
        {
        }

        /// <inheritdoc/>
        public event EventHandler RotationChanged;

        /// <inheritdoc/>
        public int? Rotation
        {
            get
            {
                return this.rotation;
            }

            private set
            {
                if (this.rotation != value)
                {
                    this.rotation = value;
                    this.RotationChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Starts the STF service, connects to it, and asks for the rotation of the main display.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Start(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            if (this.readLoop != null)
            {
                throw new InvalidOperationException("You must first stop the STF service client before you can start it.");
            }

            await this.DeviceProvider.ExecuteShellCommand(this.Device, $"am startservice --user 0 -a {PackageName}.ACTION_START -n {PackageName}/.Service", cancellationToken).ConfigureAwait(false);
            await this.Connect("stfservice", cancellationToken).ConfigureAwait(false);

            this.cancellationTokenSource = new CancellationTokenSource();
            this.readLoop = Task.Run(() => this.ReadLoop(this.cancellationTokenSource.Token));

            this.Send(MessageType.GetDisplay, new GetDisplayRequest() { Id = 0 }, 1);
        }

        /// <inheritdoc/>
        Task IRotationWatcher.Start()
        {
            return this.Start(CancellationToken.None);
        }

        /// <inheritdoc/>
        public async Task Stop()
        {
            if (this.readLoop == null)
            {
                throw new InvalidOperationException("You must first start the STF service client before you can stop it.");
            }

            this.cancellationTokenSource.Cancel();
            this.Stream.Dispose();

            try
            {
                await this.readLoop.ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is OperationCanceledException)
            {
            }

            this.readLoop = null;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            this.cancellationTokenSource?.Cancel();
            base.Dispose(disposing);
        }

        private void ReadLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                Envelope envelope = Envelope.Parser.ParseDelimitedFrom(this.Stream);

                switch (envelope.Type)
                {
                    case MessageType.EventRotation:
                        this.Rotation = RotationEvent.Parser.ParseFrom(envelope.Message).Rotation;
                        break;

                    case MessageType.GetDisplay:
                        var display = GetDisplayResponse.Parser.ParseFrom(envelope.Message);

                        if (display.Success)
                        {
                            this.Rotation = display.Rotation;
                        }

                        break;
                }
            }
        }
    }
}
