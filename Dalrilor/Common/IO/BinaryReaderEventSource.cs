/*
 * Logs short binary reads as Information events through a shared singleton whose ILogger is
 * optional; until Logger is assigned, both methods do nothing.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Common.IO
{
    internal class BinaryReaderEventSource
    {
        public static BinaryReaderEventSource Instance { get; private set; } = new BinaryReaderEventSource();

        public ILogger Logger
        {
            get;
            set;
        }

        public void ReadStructFailed(string fullName, int totalRead, int size)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(1, nameof(ReadStructFailed)), "Failed to read struct {0}, could only read {1} bytes out of expected {2}", fullName, totalRead, size);
            }
        }

        public void ReadBytesFailed(int totalRead, int count)
        {
            if (IsEnabled(LogLevel.Information))
            {
                // The placeholders are indexed, so {1} prints count (bytes requested) and {0}
                // prints totalRead.
                Logger.Log(LogLevel.Information, new EventId(2, nameof(ReadBytesFailed)), "Failed to read {1} bytes, could only read {0}.", totalRead, count);
            }
        }

        /// <summary>
        /// A null Logger counts as disabled, which keeps the Log calls above from dereferencing
        /// null.
        /// </summary>
        private bool IsEnabled(LogLevel level) => Logger != null && Logger.IsEnabled(level);
    }
}
