using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Text;
using Dalrilor.Devices.iOS;
using Dalrilor.Primitives;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    public class MjpegClientTests
    {
        [Fact]
        public void ReadsEachPart_ByContentLengthOrUpToTheNextDelimiter()
        {
            // A JPEG start, then a frame header (FF C0) of a 3 x 2 image.
            byte[] first = { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 0, 2, 0, 3, 1, 0x0D, 0x0A };
            var pipe = new Pipe();
            var body = pipe.Writer.AsStream();
            var frames = new List<byte[]>();
            var client = new MjpegClient(pipe.Reader.AsStream(), "frame");
            var feed = new MjpegScreenshotFeed(Fake.Of<IDevice>(new Dictionary<string, object>()), client);
            int size = 0;
            client.ScreenshotReceived += (s, e) =>
            {
                frames.Add(client.Buffer.Take(client.Length).ToArray());
                size = frames.Count == 1 ? feed.GetUncompressedBufferSize() : size;
            };

            void Write(string text) => body.Write(Encoding.ASCII.GetBytes(text));
            Write("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: 14\r\n\r\n");
            body.Write(first);
            Write("\r\n--frame\r\nContent-Type: image/jpeg\r\n\r\nsecond\r\n--frame--\r\n");
            body.Dispose();
            client.ReadTask.Wait();

            Assert.Equal(new[] { first, Encoding.ASCII.GetBytes("second") }, frames);
            Assert.Equal(3 * 2 * 4, size);
        }
    }
}
