namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Defines the options that should be used when opening a file in an
    /// archive.
    /// </summary>
    public enum EntryOpenOptions
    {
        /// <summary>
        /// Default behaviour. Opens the file as a read-only file stream.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that seeking is to be enabled on the stream.
        /// </summary>
        Seekable = 1,

        /// <summary>
        /// Indicates that the file should be opened for writing.
        /// </summary>
        Writable = 2
    }
}
