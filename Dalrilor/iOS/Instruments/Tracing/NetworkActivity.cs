using System;
using System.Buffers.Binary;

namespace Dalrilor.iOS.Instruments.Tracing;

/// <summary>
/// Contains a network activity sample of the power service: 25 big-endian IEEE 754 doubles.
/// </summary>
public struct NetworkActivity
{
    /// <summary>
    /// The size of this struct.
    /// </summary>
    public const int Size = 200;

    /// <summary>
    /// Gets or sets the values of the sample, in the order the service sends them.
    /// </summary>
    public double[] Values { get; set; }

    /// <summary>
    /// Parses a sample of exactly <see cref="Size"/> bytes.
    /// </summary>
    public static NetworkActivity Parse(ReadOnlyMemory<byte> memory)
    {
        if (memory.Length != NetworkActivity.Size)
        {
            throw new ArgumentOutOfRangeException(nameof(memory));
        }

        var values = new double[Size / 8];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Slice(i * 8, 8).Span));
        }

        return new NetworkActivity() { Values = values };
    }
}
