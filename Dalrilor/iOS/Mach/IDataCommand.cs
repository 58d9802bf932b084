using Dalrilor.Common.IO;
using Dalrilor.iOS.Mach;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Offset and size are 64-bit so one shape covers both 32-bit and 64-bit commands, and they
    /// locate data outside the command.
    /// </summary>
    public interface IDataCommand : ICommand
    {
        /// <summary>
        /// Gets or sets the file offset at which this command begins.
        /// </summary>
        ulong DataOffset { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of the data in this command.
        /// </summary>
        ulong DataSize { get; set; }
    }
}
