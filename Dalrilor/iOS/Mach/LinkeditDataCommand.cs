namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// A load command that points at data in the <c>__LINKEDIT</c> segment, such as the code
    /// signature (<see cref="LoadCommandType.CODE_SIGNATURE"/>).
    /// </summary>
    public struct LinkeditDataCommand : IDataCommand
    {
        /// <summary>
        /// Gets or sets the type of the load command.
        /// </summary>
        public LoadCommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the size of the load command.
        /// </summary>
        public uint CommandSize { get; set; }

        /// <summary>
        /// Gets or sets the offset of the data, from the start of the Mach-O image.
        /// </summary>
        public ulong DataOffset { get; set; }

        /// <summary>
        /// Gets or sets the size of the data.
        /// </summary>
        public ulong DataSize { get; set; }
    }
}
