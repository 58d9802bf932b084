namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// A section of a <see cref="SegmentCommand"/>, as its section record gives it.
    /// </summary>
    public struct Section : ISection
    {
        /// <inheritdoc/>
        public string SectionName { get; set; }

        /// <inheritdoc/>
        public string SegmentName { get; set; }

        /// <inheritdoc/>
        public ulong Address { get; set; }

        /// <summary>
        /// Gets or sets the size of the section, in bytes.
        /// </summary>
        public ulong Size { get; set; }

        /// <inheritdoc/>
        public ulong Offset { get; set; }

        /// <inheritdoc/>
        public SectionFlags Flags { get; set; }
    }
}
