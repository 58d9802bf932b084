/*
 * Checks the VncSession path from a VNC client to a device. The factory holds one faked provider
 * with one device, whose GetVncConnection returns a connection built on a 32 by 48 framebuffer and
 * a keyboard that queues what it gets. The test speaks RFB over a loopback socket, checks the
 * screen size and sends one key.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Vnc;
using RemoteViewing.Vnc;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Vnc
{
    public class VncSessionTests
    {
        [Fact]
        public void AClientSeesTheDeviceScreenAndItsKeysReachTheDevice()
        {
            var keys = new BlockingKeyboard();
            var screen = new VncFramebuffer("device", 32, 48, VncPixelFormat.RGB32);
            // Capture returns the same framebuffer every time, so ServerInit reports 32 by 48.
            var source = Fake.Of<IVncFramebufferSource>(new Dictionary<string, object> { ["Capture"] = (Func<VncFramebuffer>)(() => screen) });
            var connection = new VncConnection(source, new CompositeRemoteKeyboard(Task.FromResult<IVncRemoteKeyboard>(keys)), new CompositeRemoteController());
            var id = Guid.NewGuid();
            var device = new Device { ProviderId = id, UniqueId = "emulator-5554" };
            var provider = Fake.Of<IDeviceProvider>(new Dictionary<string, object>
            {
                ["Id"] = id,
                ["Devices"] = new ObservableCollection<IDevice> { device },
                ["GetVncConnection"] = (Func<IDevice, CancellationToken, VncConnection>)((d, ct) => d == device ? connection : null),
            });
            // No provider is disabled, so the faked one stays in use.
            var factory = new DeviceProviderFactory(new[] { provider }, Fake.Of<Dalrilor.Common.ISettings>(new Dictionary<string, object> { ["DisabledDeviceProviders"] = new Guid[0] }));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new TcpClient())
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                new VncSession(factory).Start(listener.AcceptTcpClient());
                listener.Stop();
                var stream = client.GetStream();
                var b = new byte[24];

                // The server opens with its protocol version, which the client echoes back.
                stream.ReadExactly(b, 0, 12);
                Assert.Equal("RFB 003.008\n", Encoding.ASCII.GetString(b, 0, 12));
                stream.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));
                // One security type is offered and type 1 (no authentication) is chosen. The
                // 4-byte result is read, then ClientInit asks for a shared session.
                stream.ReadExactly(b, 0, 2);
                stream.Write(new byte[] { 1 });
                stream.ReadExactly(b, 0, 4);
                stream.Write(new byte[] { 1 });
                stream.ReadExactly(b, 0, 24);
                // ServerInit starts with the big-endian width and height.
                Assert.Equal(32, BinaryPrimitives.ReadUInt16BigEndian(b));
                Assert.Equal(48, BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(2)));

                // A KeyEvent: type 4, pressed, two bytes of padding, then the 4-byte key symbol
                // for 'a'.
                stream.Write(new byte[] { 4, 1, 0, 0, 0, 0, 0, (byte)'a' });
                Assert.True(keys.Received.TryTake(out var key, 5000));
                Assert.Equal(KeySym.a, key.Keysym);
                Assert.True(key.Pressed);
            }
        }

        /// <summary>
        /// Queues each key event so the test can wait for it with a timeout.
        /// </summary>
        private class BlockingKeyboard : IVncRemoteKeyboard
        {
            public System.Collections.Concurrent.BlockingCollection<KeyChangedEventArgs> Received { get; } = new System.Collections.Concurrent.BlockingCollection<KeyChangedEventArgs>();

            public void HandleKeyEvent(object sender, KeyChangedEventArgs e) => this.Received.Add(e);
        }
    }
}
