namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The fixed fields of a code directory.
    /// </summary>
    public struct CodeDirectoryHeader
    {
        /// <summary>
        /// Gets or sets the version of the code directory format.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the code signing flags.
        /// </summary>
        public uint Flags { get; set; }

        /// <summary>
        /// Gets or sets the number of special slots (hashes of the Info.plist, requirements, ...).
        /// </summary>
        public uint SpecialSlotCount { get; set; }

        /// <summary>
        /// Gets or sets the number of code slots (hashes of the code pages).
        /// </summary>
        public uint CodeSlotCount { get; set; }

        /// <summary>
        /// Gets or sets the offset up to which the image is hashed; the start of the signature.
        /// </summary>
        public uint CodeLimit { get; set; }

        /// <summary>
        /// Gets or sets the size of one hash, in bytes.
        /// </summary>
        public byte HashSize { get; set; }

        /// <summary>
        /// Gets or sets the hash type: 1 for SHA-1, 2 for SHA-256.
        /// </summary>
        public byte HashType { get; set; }

        /// <summary>
        /// Gets or sets the platform identifier.
        /// </summary>
        public byte Platform { get; set; }

        /// <summary>
        /// Gets or sets the base 2 logarithm of the page size.
        /// </summary>
        public byte PageSize { get; set; }
    }
}
