using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Every load command starts with these two fields, and the next command begins CommandSize
    /// bytes further on.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Gets or sets the kind of command and data which follows.
        /// </summary>
        LoadCommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the size, in bytes, of all the data in this command.
        /// </summary>
        uint CommandSize { get; set; }
    }
}
