namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// FFmpeg's own error codes (the AVERROR tags), which are not negated errno values.
    /// </summary>
    public enum AVError : int
    {
        /// <summary>
        /// Invalid data found when processing input (AVERROR_INVALIDDATA).
        /// </summary>
        InvalidData = -1094995529,

        /// <summary>
        /// End of file (AVERROR_EOF).
        /// </summary>
        EndOfFile = -541478725,
    }
}
