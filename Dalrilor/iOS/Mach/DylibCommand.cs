namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// The fixed part of a dynamic library load command, such as <see cref="LoadCommandType.ID_DYLIB"/>
    /// or <see cref="LoadCommandType.LOAD_DYLIB"/>. The name follows at <see cref="NameOffset"/>.
    /// </summary>
    public struct DylibCommand
    {
        public LoadCommandType CommandType;

        public uint CommandSize;

        /// <summary>
        /// The offset of the name of the library, from the start of the command.
        /// </summary>
        public uint NameOffset;

        public uint Timestamp;

        /// <summary>
        /// The current version of the library, as 0xXXXXYYZZ for version X.Y.Z.
        /// </summary>
        public uint CurrentVersion;

        public uint CompatibilityVersion;
    }
}
