/*
 * Speaker layouts as 64-bit flags: each single-bit member marks one speaker position and each
 * layout is the union of its positions, so a layout can be tested for a speaker with bitwise AND.
 */
using System;

namespace Dalrilor.Multimedia.FFmpeg
{
    [Flags]
    public enum AVChannelLayout : ulong
    {
        Unknown = 0,
        BackCenter = 1 << 16,
        BackLeft = 1 << 15,
        BackRight = 1 << 17,
        DirectLeft = 1UL << 33,
        DirectRight = 1UL << 34,
        Downmix = (StereoLeft | StereoRight),
        Hexadecagonal = (Octagonal | WideLeft | WideRight | BackLeft | BackRight | BackCenter | TopFrontCenter | TopFrontLeft | TopFrontRight),
        Hexagonal = 0x137,
        LowFrequency = (1 << 3),
        LowFrequency2 = 1UL << 35,
        Mono = 0x4,
        Native = 1UL << 63,
        Octagonal = 0x737,

        /// <summary>
        /// Layouts build on one another, e.g. _5Point1 = Surround 0x7 | SideLeft 0x200 | SideRight
        /// 0x400 | LowFrequency 0x8 = 0x60F.
        /// </summary>
        _2Point1 = (Stereo | LowFrequency),
        _2_1 = (Stereo | 0x100),
        _2_2 = (Stereo | SideLeft | SideRight),
        Quad = 0x33,
        _3Point1 = (Surround | LowFrequency),
        _4Point0 = (Surround | 0x100),
        _4Point1 = (_4Point0 | LowFrequency),
        _5Point0 = (Surround | SideLeft | SideRight),
        _5Point0Back = (Surround | 0x30),
        _5Point1 = (_5Point0 | LowFrequency),
        _5Point1Back = (_5Point0Back | LowFrequency),
        _6Point0 = (_5Point0 | 0x100),
        _6Point0Front = (_2_2 | 0xC0),
        _6Point1 = (_5Point1 | 0x100),
        _6Point1Back = (_5Point1Back | 0x100),
        _6Point1Front = (_6Point0Front | LowFrequency),
        _7Point0 = (_5Point0Back | SideLeft | SideRight),
        _7Point0Front = (_5Point0 | 0xC0),
        _7Point1 = (_5Point1Back | SideLeft | SideRight),
        _7Point1Wide = (_5Point1 | 0xC0),
        _7Point1WideBack = (_5Point1Back | 0xC0),
        SideLeft = (1 << 9),
        SideRight = (1 << 10),
        StereoLeft = (1u << 29), // Stereo downmix.
        StereoRight = (1u << 30), // Stereo downmix.
        Stereo = 0x3,
        Surround = (Stereo | Mono),
        TopCenter = (1 << 11),
        TopFrontCenter = (1 << 13),
        TopFrontLeft = (1 << 12),
        TopFrontRight = (1 << 14),
        /// <summary>
        /// Bit 31 is shifted from 1u because an int shifted into bit 31 is negative and cannot
        /// convert to this ulong enum.
        /// </summary>
        WideLeft = (1u << 31),
        /// <summary>
        /// Bits 32 and above need 1UL, since an int shift uses only the low five bits of its count,
        /// which would make 1 &lt;&lt; 32 equal 1.
        /// </summary>
        WideRight = (1UL << 32)
    }
}
