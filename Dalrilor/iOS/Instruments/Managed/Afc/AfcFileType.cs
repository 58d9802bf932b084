namespace Dalrilor.iOS.Instruments.Managed.Afc
{
    /// <summary>
    /// The kind of a file the AFC service reports (its <c>st_ifmt</c> value).
    /// </summary>
    public enum AfcFileType
    {
        /// <summary>
        /// A kind this client does not know.
        /// </summary>
        Unknown,

        /// <summary>
        /// A regular file (<c>S_IFREG</c>).
        /// </summary>
        RegularFile,

        /// <summary>
        /// A directory (<c>S_IFDIR</c>).
        /// </summary>
        Directory,

        /// <summary>
        /// A symbolic link (<c>S_IFLNK</c>).
        /// </summary>
        SymbolicLink,
    }
}
