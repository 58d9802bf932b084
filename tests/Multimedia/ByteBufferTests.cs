/*
 * Drives a ByteBuffer through a ByteBufferStream: bytes must come back in order after wrapping
 * past the ring's edge and growing past its first size, a read with no data waits, and WriteEnd
 * releases a waiting reader with 0.
 */
using System.Linq;
using System.Threading.Tasks;
using Dalrilor.Common.FFmpeg;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Multimedia
{
    public class ByteBufferTests
    {
        [Fact]
        public void BytesComeOutInOrderAcrossTheRingEdgeAndGrowthAndThenTheEndReadsZero()
        {
            var buffer = new ByteBuffer(8, 64);
            var stream = new ByteBufferStream(buffer);
            byte[] read = new byte[40];

            stream.Write(Enumerable.Range(0, 6).Select(i => (byte)i).ToArray(), 0, 6);
            stream.Flush();
            Assert.Equal(4, stream.Read(read, 0, 4));
            stream.Write(Enumerable.Range(6, 4).Select(i => (byte)i).ToArray(), 0, 4);
            stream.Write(Enumerable.Range(10, 26).Select(i => (byte)i).ToArray(), 0, 26);
            var waiting = Task.Run(() => stream.Read(read, 4, 36));
            // Six written, four read, then thirty more leave 32 waiting, so the 36-byte read
            // returns 32 instead of waiting for the rest.
            Assert.Equal(32, waiting.Result);
            Assert.Equal(Enumerable.Range(0, 36).Select(i => (byte)i), read.Take(36));

            var late = Task.Run(() => stream.Read(read, 0, 1));
            // Nothing is left to read, so the read blocks; 100 ms without completing shows it
            // waits.
            Assert.False(late.Wait(100));
            buffer.WriteEnd();
            Assert.Equal(0, late.Result);
        }
    }
}
