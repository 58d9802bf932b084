namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// The header at the start of one Mach-O image.
    /// </summary>
    public class MachHeader
    {
        /// <summary>
        /// Gets or sets the magic number, which also tells the byte order and the word size.
        /// </summary>
        public MachMagic Magic { get; set; }

        /// <summary>
        /// Gets or sets the processor type of the image.
        /// </summary>
        public CpuType CpuType { get; set; }

        /// <summary>
        /// Gets or sets the processor subtype of the image, without the capability bits.
        /// </summary>
        public CpuSubType CpuSubType { get; set; }

        /// <summary>
        /// Gets or sets the kind of image (executable, library, ...).
        /// </summary>
        public MachFileType FileType { get; set; }

        /// <summary>
        /// Gets or sets the number of load commands that follow the header.
        /// </summary>
        public uint NumberOfCommands { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of all load commands.
        /// </summary>
        public uint SizeOfCommands { get; set; }

        /// <summary>
        /// Gets or sets the flags of the image.
        /// </summary>
        public MachFlags Flags { get; set; }
    }
}
