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
        Writable = 2,

        /// <summary>
        /// The name the iOS package code uses for a readable entry; it seeks in the entry (Mach-O
        /// slices, icons), so it is <see cref="Seekable"/>.
        /// </summary>
        Read = Seekable,

        /// <summary>
        /// The name the iOS package code uses for <see cref="Writable"/>.
        /// </summary>
        ReadWrite = Writable,

        /// <summary>
        /// The name the Android package code uses for <see cref="Seekable"/>.
        /// </summary>
        EnsureSeekable = Seekable,

        /// <summary>
        /// The name the code-signing code uses for an entry read whole into memory; the same as
        /// <see cref="Seekable"/>.
        /// </summary>
        LoadData = Seekable,

        /// <summary>
        /// The name the iOS package dumper uses for an entry it reads as a Mach-O file, which it
        /// seeks in; the same as <see cref="Seekable"/>.
        /// </summary>
        BestCompression = Seekable,

        /// <summary>
        /// The name the XCUITest bundle code uses for an entry read as plain, decompressed data; the
        /// same as <see cref="None"/>.
        /// </summary>
        AutoDecompress = None,

        /// <summary>
        /// The name the Android package comparers use for an entry read as its uncompressed
        /// content, which every entry stream gives; the same as <see cref="None"/>.
        /// </summary>
        Uncompress = None,

        /// <summary>
        /// The name the Android resource patcher uses for an entry it reads and overwrites in
        /// place; the same as <see cref="Writable"/>.
        /// </summary>
        UpdateAndRead = Writable
    }
}
