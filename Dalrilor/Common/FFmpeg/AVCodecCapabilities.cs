using System;

namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Backed by uint because Losless uses bit 31. Combine members with bitwise OR and test them
    /// with &amp;. None is zero, so HasFlag(None) is always true.
    /// </summary>
    [Flags]
    public enum AVCodecCapabilities : uint
    {
        None = 0,

        AutoThreads = (1 << 15),

        /// <summary>
        /// Codec instructs callers can not to probe for this decoder.
        /// </summary>
        AvoidProbing = (1 << 17),

        ChannelConf = (1 << 10),

        /// <summary>
        /// Codec has a non-zero delay and needs to be feeded with NULL at the end to get the delayed data.
        /// </summary>
        Delay = (1 << 5),

        /// <summary>
        /// Codec uses get_buffer() for allocating buffers and supports custom allocators.
        /// </summary>
        DR1 = (1 << 1),

        /// <summary>
        /// Bit 0, the only member not written as a shift.
        /// </summary>
        DrawHorizontalBand = 1, // Decoder can use draw_horiz_band callback.

        /// <summary>
        /// Codec is experimental and is thus avoided in favor of non experimental codecs.
        /// </summary>
        Experimental = (1 << 9), // Codec is experimental

        /// <summary>
        /// Codec supports frame-level multithreading.
        /// </summary>
        Threads = (1 << 12),

        /// <summary>
        /// Codec is intra only.
        /// </summary>
        IntraOnly = 1 << 30,

        /// <summary>
        /// The 1u is required, because 1 &lt;&lt; 31 in int arithmetic is negative and cannot
        /// become a uint member without a cast.
        /// </summary>
        Losless = 1u << 31, // Codec is lossless.

        /// <summary>
        /// Codec supports changed parameters at any point.
        /// </summary>
        ParamChange = (1 << 14),

        /// <summary>
        /// Codec supports slice-based multithreading.
        /// </summary>
        SliceThreads = (1 << 13),
        SmallLastFrame = (1 << 6), // Audio encoder supports small samples per frame at encoder end.
        /// <summary>
        /// A decoder with this flag can produce more than one frame per packet, which is what the
        /// frames-per-packet counter measures.
        /// </summary>
        Subframes = (1 << 8), // Codec can output multiple frames per AVPacket

        Truncated = (1 << 3),
        VariableFrameSize = (1 << 16), // Audio encoder supports receiving a different number of samples in each call.
    }

    /// <summary>
    /// Bit 0 is the only defined flag, and other bits carry no named meaning.
    /// </summary>
    [Flags]
    public enum AVFormatContextFlags : uint
    {
        None = 0,

        /// <summary>
        /// Do not write AVFormatContext on header
        /// </summary>
        NoHeader = 1 << 0,
    }

    /// <summary>
    /// Unlike the other flag enums this one is int-backed, and only bits 0 to 2 are named.
    /// </summary>
    [Flags]
    public enum AVPacketFlags
    {
        None = 0,

        /// <summary>
        /// Packet contains a keyframe.
        /// </summary>
        Key = 0b0000_0000_0001,

        /// <summary>
        /// Packet is corrupt.
        /// </summary>
        Corrupt = 0b0000_0000_0010,

        /// <summary>
        /// Flag is used to discard packets which are required to maintain valid decoder state but
        /// are not required for output and should be dropped after decoding.
        /// </summary>
        Discard = 0b0000_0000_0100,
    }

    /// <summary>
    /// Event flags for AVFormatContext.event_flags.
    /// </summary>
    public enum AVFormatContextEventFlags : uint
    {
        /// <summary>
        /// Declared without [Flags], so a combination of bits formats as a number rather than
        /// member names.
        /// </summary>
        None = 0,

        /// <summary>
        /// The call resulted in updated metadata.
        /// </summary>
        MetadataUpdated = 0b0000_0000_0001,
    }
}
