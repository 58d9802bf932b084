namespace Dalrilor.Common.Xar
{
    /// <summary>
    /// <para>
    /// LZMA decoding flags</para>
    /// <para>
    /// typedef enum {
    ///     LZMA_TELL_NO_CHECK = 0x01,
    ///     LZMA_TELL_UNSUPPORTED_CHECK = 0x02,
    ///     LZMA_TELL_ANY_CHECK = 0x04,
    ///     LZMA_CONCATENATED = 0x08
    /// } lzma_decode_flags;</para>
    /// </summary>
    enum LzmaDecodeFlags : uint
    {
        /// <summary>
        /// Tell that there is no integrity check.
        /// </summary>
        TellNoCheck = 0x01,

        /// <summary>
        /// Tell that the integrity check is not supported.
        /// </summary>
        TellUnsupportedCheck = 0x02,

        /// <summary>
        /// Tell the actual type of the integrity check.
        /// </summary>
        TellAnyCheck = 0x04,

        /// <summary>
        /// Decode multiple concatenated .xz files. If a .xz file
        /// has Stream Padding, it must be a multiple of four bytes.
        /// If this flag is not used and there at least four bytes
        /// of input remaining after the first .xz Stream,
        /// lzma_code() will return LZMA_DATA_ERROR as the
        /// Stream Padding is considered corrupt.
        /// </summary>
        Concatenated = 0x08,
    }

    /// <summary>
    /// <para>
    /// typedef enum {
    ///     LZMA_OK = 0,
    ///     LZMA_STREAM_END = 1,
    ///     LZMA_NO_CHECK = 2,
    ///     LZMA_UNSUPPORTED_CHECK = 3,
    ///     LZMA_GET_CHECK = 4,
    ///     LZMA_MEM_ERROR = 5,
    ///     LZMA_MEMLIMIT_ERROR = 6,
    ///     LZMA_FORMAT_ERROR = 7,
    ///     LZMA_OPTIONS_ERROR = 8,
    ///     LZMA_DATA_ERROR = 9,
    ///     LZMA_BUF_ERROR = 10,
    ///     LZMA_PROG_ERROR = 11,
    /// } lzma_ret;</para>
    /// </summary>
    enum LzmaResult : uint
    {
        /// <summary>
        /// Numbers mirror lzma_ret above one to one, so changing any value mismaps native results.
        /// </summary>
        OK = 0,
        /// <summary>
        /// StreamEnd means decoding finished, not that it failed.
        /// </summary>
        StreamEnd = 1,
        NoCheck = 2,
        UnsupportedCheck = 3,
        GetCheck = 4,
        MemError = 5,
        MemlimitError = 6,
        FormatError = 7,
        OptionsError = 8,
        DataError = 9,
        BufferError = 10,
        ProgError = 11
    }

    /// <summary>
    /// <para>
    /// typedef enum {
    ///     LZMA_RUN = 0,
    ///     LZMA_SYNC_FLUSH = 1,
    ///     LZMA_FULL_FLUSH = 2,
    ///     LZMA_FINISH = 3,
    ///     LZMA_FULL_BARRIER = 4
    /// } lzma_action;</para>
    /// </summary>
    enum LzmaAction : int
    {
        /// <summary>
        /// Int-backed to match lzma_action; each value must equal its C constant.
        /// </summary>
        Run = 0,
        SyncFlush = 1,
        FullFlush = 2,
        /// <summary>
        /// Finish tells the coder that no more input follows.
        /// </summary>
        Finish = 3,
        FullBarrier = 4
    }

    /// <summary>
    /// Values are not consecutive (0, 1, 4, 10), so they cannot serve as an array index.
    /// </summary>
    enum LzmaCheck
    {
        None = 0,
        Crc32 = 1,
        Crc64 = 4,
        Sha256 = 10
    }
}
