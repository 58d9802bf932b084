// Stands in for the SharpAdbClient library (not served by NuGet): the binary log entries that
// `logcat -B` writes (a logger_entry header, then priority, tag and message).

using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Text;

namespace SharpAdbClient.Logs
{
    /// <summary>
    /// A log buffer of the device.
    /// </summary>
    public enum LogId
    {
        /// <summary>The system log (<c>-b system</c>).</summary>
        System = 3,
    }

    /// <summary>
    /// One entry of a text log buffer.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// The letters of the priorities 0 to 7 (unknown, default, verbose, debug, info, warn, error, fatal).
        /// </summary>
        private const string PriorityLetters = "??VDIWEF";

        /// <summary>
        /// Gets the id of the process that wrote the entry.
        /// </summary>
        public int ProcessId { get; private set; }

        /// <summary>
        /// Gets the id of the thread that wrote the entry.
        /// </summary>
        public int ThreadId { get; private set; }

        /// <summary>
        /// Gets the time the entry was written.
        /// </summary>
        public DateTimeOffset TimeStamp { get; private set; }

        /// <summary>
        /// Gets the priority, 2 (verbose) to 7 (fatal).
        /// </summary>
        public byte Priority { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Formats the entry as <c>logcat -v threadtime</c> does, in local time.
        /// </summary>
        /// <returns>The formatted entry.</returns>
        public override string ToString()
        {
            char priority = this.Priority < PriorityLetters.Length ? PriorityLetters[this.Priority] : '?';
            string time = this.TimeStamp.ToLocalTime().ToString("MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return $"{time} {this.ProcessId,5} {this.ThreadId,5} {priority} {this.Tag}: {this.Message}";
        }

        /// <summary>
        /// Reads the next entry.
        /// </summary>
        /// <param name="stream">The output of <c>logcat -B</c>.</param>
        /// <returns>The entry, or <c>null</c> at the end of the stream.</returns>
        internal static LogEntry Read(Stream stream)
        {
            // Header: u16 payload length, u16 header size (0 in the first version, which has 20
            // bytes), i32 pid, i32 tid, i32 seconds, i32 nanoseconds, then fields of later versions.
            byte[] header = new byte[20];

            if (stream.ReadAtLeast(header, header.Length, false) < header.Length)
            {
                return null;
            }

            int length = BinaryPrimitives.ReadUInt16LittleEndian(header);
            int headerSize = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2));

            if (headerSize > 20)
            {
                stream.ReadExactly(new byte[headerSize - 20]);
            }

            byte[] payload = new byte[length];
            stream.ReadExactly(payload);

            // Payload: priority byte, tag and message, each ended by NUL.
            int tagEnd = length > 1 ? Array.IndexOf(payload, (byte)0, 1) : -1;
            tagEnd = tagEnd < 0 ? length : tagEnd;
            int messageStart = Math.Min(tagEnd + 1, length);
            int messageEnd = Array.IndexOf(payload, (byte)0, messageStart);
            messageEnd = messageEnd < 0 ? length : messageEnd;

            return new LogEntry
            {
                ProcessId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4)),
                ThreadId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(8)),
                TimeStamp = DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12)))
                    .AddTicks(BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(16)) / 100),
                Priority = length > 0 ? payload[0] : (byte)0,
                Tag = tagEnd > 1 ? Encoding.UTF8.GetString(payload, 1, tagEnd - 1) : string.Empty,
                Message = Encoding.UTF8.GetString(payload, messageStart, messageEnd - messageStart).TrimEnd('\n'),
            };
        }
    }
}
