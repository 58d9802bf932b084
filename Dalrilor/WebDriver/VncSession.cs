using Dalrilor.Runtime;
using RemoteViewing.Vnc.Server;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Serves one VNC client: shows it the screen of the first known device and passes its key
    /// and pointer events on to that device.
    /// </summary>
    public class VncSession
    {
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private VncServerSession session;

        /// <summary>
        /// Initializes a new instance of the <see cref="VncSession"/> class.
        /// </summary>
        /// <param name="deviceProviderFactory">
        /// The factory which gives the devices and their providers.
        /// </param>
        public VncSession(IDeviceProviderFactory deviceProviderFactory)
        {
            this.deviceProviderFactory = deviceProviderFactory ?? throw new ArgumentNullException(nameof(deviceProviderFactory));
        }

        /// <summary>
        /// Starts serving a client. The connection is closed at once when no device is known.
        /// </summary>
        /// <param name="client">
        /// The client which connected to the VNC port.
        /// </param>
        public void Start(TcpClient client)
        {
            var device = this.deviceProviderFactory.Devices.FirstOrDefault();
            if (device == null)
            {
                client.Dispose();
                return;
            }

            var connection = this.deviceProviderFactory.GetProvider(device, true).GetVncConnection(device, CancellationToken.None);

            this.session = new VncServerSession();
            this.session.FramebufferSource = connection.FramebufferSource;
            this.session.KeyChanged += connection.Keyboard.HandleKeyEvent;
            this.session.PointerChanged += connection.Controller.HandleTouchEvent;
            this.session.Closed += (sender, e) => client.Dispose();
            this.session.Connect(client.GetStream());
        }
    }
}
