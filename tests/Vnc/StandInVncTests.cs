/*
 * Runs the RFB handshake by hand against a VncSession backed by the Android provider over AdbHost.
 * It then checks the framebuffer, and checks that a key and a tap reach the StandInDevice, whose
 * InputReceived events are collected in a blocking queue.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dalrilor.Common;
using Dalrilor.Devices.Android;
using Dalrilor.Runtime;
using Dalrilor.Stubs.AndroidDevice;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Vnc
{
    /// <summary>
    /// A VNC client of <see cref="VncSession"/> with the Android provider on the adb stand-in: the
    /// screen comes from minicap, keys go to the STF agent and the pointer to minitouch.
    /// </summary>
    public class StandInVncTests
    {
        [Fact]
        public void AClientGetsTheStandInScreenAndItsKeyAndTapReachTheDevice()
        {
            var input = new BlockingCollection<string>();
            var device = new StandInDevice("standin-vnc");
            device.InputReceived += input.Add;
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["DisabledDeviceProviders"] = new Guid[0], ["AndroidScreenshotFeed"] = "minicap" });

            using (var host = new AdbHost(0, device))
            using (var adb = new AndroidDebugBridgeClient(new DnsEndPoint("127.0.0.1", host.Port), settings) { ClientOnly = true })
            using (var provider = new LocalDeviceProvider(adb, settings))
            using (var client = new TcpClient())
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                // The session starts on the accepted socket; the listener is only needed for that
                // one connection.
                new VncSession(new DeviceProviderFactory(new[] { provider }, settings)).Start(listener.AcceptTcpClient());
                listener.Stop();
                var stream = client.GetStream();
                // Room for a 16-byte update header plus 360 by 640 pixels at 4 bytes each.
                var b = new byte[16 + (360 * 640 * 4)];

                // RFB handshake: read the server's 12-byte version and send ours. The server
                // offers a one-entry security type list, answered with type 1 (no authentication).
                // After the 4-byte security result comes ClientInit with the shared flag set.
                stream.ReadExactly(b, 0, 12);
                stream.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));
                stream.ReadExactly(b, 0, 2);
                stream.Write(new byte[] { 1 });
                stream.ReadExactly(b, 0, 4);
                stream.Write(new byte[] { 1 });
                stream.ReadExactly(b, 0, 24);
                Assert.Equal(360, BinaryPrimitives.ReadUInt16BigEndian(b));
                Assert.Equal(640, BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(2)));
                // The ServerInit name length sits at offset 20; the name itself is read and
                // dropped.
                stream.ReadExactly(b, 0, (int)BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(20)));

                // FramebufferUpdateRequest (type 3), not incremental, at 0,0, with width 0x0168 =
                // 360 and height 0x0280 = 640.
                stream.Write(new byte[] { 3, 0, 0, 0, 0, 0, 1, 104, 2, 128 });
                stream.ReadExactly(b, 0, b.Length);
                // One raw-encoded rectangle covering the whole 360 by 640 screen.
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0, 1, 104, 2, 128, 0, 0, 0, 0 }, b[..16]);
                Assert.InRange(b[16], 0xB0, 0xD0);
                Assert.InRange(b[17], 0x70, 0x90);
                Assert.InRange(b[18], 0x20, 0x40);

                // A KeyEvent pressing 'a', then two PointerEvents at 100,200: the first with the
                // first button down, the second with it released.
                stream.Write(new byte[] { 4, 1, 0, 0, 0, 0, 0, (byte)'a', 5, 1, 0, 100, 0, 200, 5, 0, 0, 100, 0, 200 });
                // The key and the tap reach the device on two connections, so only the tap's own
                // commands arrive in a fixed order.
                var received = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(input.TryTake(out string item, 10000));
                    received.Add(item);
                }

                Assert.Contains("type a", received);
                received.Remove("type a");
                Assert.Equal(new[] { "touch d 1 99 199 50", "touch c" }, received);
            }
        }
    }
}
