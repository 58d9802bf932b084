using System;

namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Bits 0 to 3 describe coding properties and the subtitle kinds start at bit 16, so bits 4 to
    /// 15 are unnamed.
    /// </summary>
    [Flags]
    public enum AVCodecProps
    {
        None = 0,

        /// <summary>
        /// Codec is intra only.
        /// </summary>
        INTRA_ONLY = 1 << 0,

        /// <summary>
        /// Codec is lossy.
        /// </summary>
        LOSSY = 1 << 1,

        /// <summary>
        /// Codec is lossless.
        /// </summary>
        LOSSLESS = 1 << 2,

        /// <summary>
        /// Codec supports frame reordering.
        /// </summary>
        REORDER = 1 << 3,

        /// <summary>
        /// Subtitle codec is bitmap based. Decoded AVSubtitle data can be accessed via AVSubtitleRect.data.
        /// </summary>
        BITMAP_SUB = 1 << 16,

        /// <summary>
        /// Subtitle codec is text based. Decoded AVSubtitle data can be accessed via AVSubtitleRect.ass.
        /// </summary>
        TEXT_SUB = 1 << 17,
    }
}
