namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// The valid values to be used for the <c>st_mode</c> field on MacOS
    /// and Linux.
    /// </summary>
    public enum FileType : int
    {
        /// <summary>
        /// Named pipe (fifo)
        /// </summary>
        S_IFIFO = 0x1000,

        /// <summary>
        /// Character special
        /// </summary>
        S_IFCHR = 0x2000,

        /// <summary>
        /// Directory
        /// </summary>
        S_IFDIR = 0x4000,

        /// <summary>
        /// Block special
        /// </summary>
        S_IFBLK = 0x6000,

        /// <summary>
        /// Regular file
        /// </summary>
        S_IFREG = 0x8000,

        /// <summary>
        /// Symbolic link
        /// </summary>
        S_IFLNK = 0xA000,

        /// <summary>
        /// Socket
        /// </summary>
        S_IFSOCK = 0xC000
    }
}
