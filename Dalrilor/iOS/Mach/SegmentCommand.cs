namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// A segment load command (<see cref="LoadCommandType.SEGMENT"/> or
    /// <see cref="LoadCommandType.SEGMENT_64"/>): a range of the file mapped into memory. Its
    /// sections are read by <see cref="MachObject.GetSections(SegmentCommand)"/>.
    /// </summary>
    public class SegmentCommand : ISegmentCommand
    {
        /// <inheritdoc/>
        public LoadCommandType CommandType { get; set; }

        /// <inheritdoc/>
        public uint CommandSize { get; set; }

        /// <inheritdoc/>
        public string SegmentName { get; set; }

        /// <inheritdoc/>
        public ulong VmAddress { get; set; }

        /// <inheritdoc/>
        public ulong VmSize { get; set; }

        /// <summary>
        /// Gets or sets the offset of the segment in the file.
        /// </summary>
        public ulong DataOffset { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes the segment takes in the file.
        /// </summary>
        public ulong DataSize { get; set; }

        /// <inheritdoc/>
        public VmProtection MaxProtection { get; set; }

        /// <inheritdoc/>
        public VmProtection InitialProtection { get; set; }

        /// <inheritdoc/>
        public uint NumberOfSections { get; set; }

        /// <inheritdoc/>
        public uint Flags { get; set; }
    }
}
