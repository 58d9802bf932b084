using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Devices.Android;
using Dalrilor.Devices.Android.Mini;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Stubs.AndroidDevice;
using Dalrilor.WebDriver.Models;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    /// <summary>
    /// The minicap frame reader of <see cref="MiniCapClient"/>, installed and started on the adb
    /// stand-in, reading a minicap stream given by the test.
    /// </summary>
    public sealed class MiniCapClientTests : IDisposable
    {
        private readonly AdbHost host = new AdbHost(0, new StandInDevice("standin-minicap"));

        private readonly AndroidDebugBridgeClient adb;

        private readonly LocalDeviceProvider provider;

        public MiniCapClientTests()
        {
            // This setting makes the provider hand out a minicap feed, which the last two tests
            // rely on.
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["AndroidScreenshotFeed"] = "minicap" });
            this.adb = new AndroidDebugBridgeClient(new DnsEndPoint("127.0.0.1", this.host.Port), settings) { ClientOnly = true };
            this.provider = new LocalDeviceProvider(this.adb, settings);
        }

        public void Dispose()
        {
            this.provider.Dispose();
            this.adb.Dispose();
            this.host.Dispose();
        }

        [Fact]
        public async Task AFrameLongerThanTheFirstBufferIsReadWholeAndAPortraitBannerSwapsTheSize()
        {
            // Byte i holds i mod 256, so a dropped, repeated or misplaced chunk would change the
            // contents.
            byte[] frame = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            // The stream is the banner, then the frame length as a 4-byte integer in machine byte
            // order, then the frame itself.
            var client = this.Client(Banner(1, orientation: 1).Concat(BitConverter.GetBytes(frame.Length)).Concat(frame).ToArray());

            await client.Start(new CancellationTokenSource(10000).Token);

            // The banner records 360 by 640, and orientation 1 makes the client report the size
            // swapped as 640 by 360.
            Assert.Equal((640, 360), (client.Width, client.Height));
            // The screenshot buffer is read under its read lock, and only its first ScreenshotSize
            // bytes hold the frame.
            client.ScreenshotLock.EnterReadLock();
            Assert.Equal(frame, client.Screenshot.Take(client.ScreenshotSize));
            client.ScreenshotLock.ExitReadLock();
            await client.Stop(CancellationToken.None);
        }

        [Fact]
        public void ABannerOfAnotherVersionFailsTheConnection_AndStartOnceTheClientGivesUp()
        {
            // A banner with version 2 and orientation 0.
            var client = this.Client(Banner(2, orientation: 0));

            Task start = client.Start(CancellationToken.None);

            // Connected has to fault with a MiniException, which Wait wraps in an
            // AggregateException.
            var ex = Assert.Throws<AggregateException>(() => client.Connected.Task.Wait(10000));
            Assert.IsType<MiniException>(ex.InnerException);
            // Start has to finish on its own within 20 seconds, with the same MiniException, and
            // not keep retrying.
            Assert.Same(start, Task.WhenAny(start, Task.Delay(20000)).Result);
            Assert.IsType<MiniException>(Assert.Throws<AggregateException>(() => start.Wait()).InnerException);
        }

        [Fact]
        public void TheProviderFeedGivesTheStandInScreenAsJpeg()
        {
            IDevice device = this.provider.Devices.Single();

            using (var feed = (IRawScreenshotFeed)this.provider.GetScreenshotFeed(device))
            using (var jpeg = new MemoryStream())
            {
                Assert.True(feed.GetCompressedScreenshot(jpeg));
                // Every JPEG starts with the marker bytes FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.ToArray()[..2]);
                Assert.True(this.host.Device.ReadFile("/data/local/tmp/dalrilor/minicap/2.3.0/minicap.so") != null);
            }
        }

        [Fact]
        public async Task TheFeedIsStreamedAsJpegFramesEachFollowedByTheBoundary()
        {
            IDevice device = this.provider.Devices.Single();

            using (var feed = this.provider.GetScreenshotFeed(device))
            {
                var context = new DefaultHttpContext();
                var body = new MemoryStream();
                context.Response.Body = body;

                // The token cancels after one second, which ends the stream so that the body can
                // be inspected.
                await new ScreenshotFeedMotionJpegPushStreamWriter(null, device, feed, 1, 100).OnStreamAvailable(context, new CancellationTokenSource(1000).Token);

                // Latin1 maps each byte to one character, and splitting on the boundary header
                // leaves whatever came before the first boundary in frames[0], so frames[1] is the
                // first frame.
                string[] frames = Encoding.Latin1.GetString(body.ToArray()).Split("\r\n--" + ScreenshotFeedMotionJpegPushStreamWriter.Boundary + "\r\nContent-Type: image/jpeg\r\n\r\n");
                Assert.True(frames.Length > 2);
                Assert.StartsWith("\xFF\xD8", frames[1]);
            }
        }

        private static byte[] Banner(byte version, byte orientation)
        {
            // Version, then a banner length of 24 (2 + 5 × 4 + 2), then pid 4321, then two 360 by
            // 640 sizes, then the orientation byte and a zero byte.
            return new byte[] { version, 24 }.Concat(new[] { 4321, 360, 640, 360, 640 }.SelectMany(BitConverter.GetBytes)).Concat(new byte[] { orientation, 0 }).ToArray();
        }

        private StreamMiniCapClient Client(byte[] stream)
        {
            IDevice device = this.provider.Devices.Single();
            // The rotation watcher is faked: subscribing to RotationChanged does nothing, Rotation
            // is 0 and Stop completes at once.
            var watcher = Fake.Of<IRotationWatcher>(new Dictionary<string, object>
            {
                ["add_RotationChanged"] = (Action<EventHandler>)(h => { }),
                ["Rotation"] = (int?)0,
                ["Stop"] = (Func<Task>)(() => Task.CompletedTask),
            });
            var client = new StreamMiniCapClient(device, this.provider, watcher, stream);
            // Install runs here so that each test can call Start on the returned client straight
            // away.
            client.Install();
            return client;
        }

        /// <summary>
        /// Reads the given bytes where minicap's socket would be.
        /// </summary>
        private class StreamMiniCapClient : MiniCapClient
        {
            private readonly byte[] stream;

            public StreamMiniCapClient(IDevice device, IDeviceProvider deviceProvider, IRotationWatcher watcher, byte[] stream)
                : base(device, deviceProvider, watcher)
            {
                this.stream = stream;
            }

            public override Task<Stream> CreateNetworkStream(CancellationToken cancellationToken)
            {
                // Each call wraps the same bytes in a new stream, so a reconnect reads them again
                // from the start.
                return Task.FromResult<Stream>(new MemoryStream(this.stream));
            }
        }
    }
}
