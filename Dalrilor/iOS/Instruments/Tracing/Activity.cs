using System;
using System.Buffers.Binary;
using Dalrilor.Devices.iOS.Instruments;

namespace Dalrilor.iOS.Instruments.Tracing;

/// <summary>
/// Contains information about a sample related to resource usage
/// </summary>
public struct Activity
{
    /// <summary>
    /// The size of this struct.
    /// </summary>
    public const int Size = 40;

    /// <summary>
    /// The duration of this activity.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// In milliseconds. Expected value: 0 +/- 2ms.
    /// </summary>
    public double Unknown { get; set; }

    /// <summary>
    /// Milliseconds the foreground app was active
    /// </summary>
    public double ForegroundApp { get; set; }

    /// <summary>
    /// In milliseconds.
    /// </summary>
    public double Graphics { get; set; }

    /// <summary>
    /// In milliseconds.
    /// </summary>
    public double Media { get; set; }

    /// <summary>
    /// A sample is exactly 40 bytes: five big-endian IEEE 754 doubles at offsets 0, 8, 16, 24 and
    /// 32. For example, bytes 3F F0 00 00 00 00 00 00 at offset 0 give a Duration of one second.
    /// </summary>
    public static Activity Parse(ReadOnlyMemory<byte> memory)
    {
        // Any other length throws, so callers must split the data into 40-byte blocks before
        // parsing.
        if (memory.Length != Activity.Size)
        {
            throw new ArgumentOutOfRangeException(nameof(memory));
        }

        return new Activity()
        {
            Duration = TimeSpan.FromSeconds(BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(0, 8).Span))),
            Unknown = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(8, 8).Span)),
            ForegroundApp = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(16, 8).Span)),
            Graphics = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(24, 8).Span)),
            Media = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(32, 8).Span)),
        };
    }
}
