using System;

namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// The permission bits of a Unix file mode (the low 12 bits of <c>st_mode</c>), as used by
    /// <see cref="AttributeParser"/>.
    /// </summary>
    [Flags]
    public enum Permissions : int
    {
        /// <summary>
        /// Execute permission for others (octal 0001).
        /// </summary>
        S_IXOTH = 0x1,

        /// <summary>
        /// Write permission for others (octal 0002).
        /// </summary>
        S_IWOTH = 0x2,

        /// <summary>
        /// Read permission for others (octal 0004).
        /// </summary>
        S_IROTH = 0x4,

        /// <summary>
        /// Execute permission for the group (octal 0010).
        /// </summary>
        S_IXGRP = 0x8,

        /// <summary>
        /// Write permission for the group (octal 0020).
        /// </summary>
        S_IWGRP = 0x10,

        /// <summary>
        /// Read permission for the group (octal 0040).
        /// </summary>
        S_IRGRP = 0x20,

        /// <summary>
        /// Execute permission for the owner (octal 0100).
        /// </summary>
        S_IXUSR = 0x40,

        /// <summary>
        /// Write permission for the owner (octal 0200).
        /// </summary>
        S_IWUSR = 0x80,

        /// <summary>
        /// Read permission for the owner (octal 0400).
        /// </summary>
        S_IRUSR = 0x100,

        /// <summary>
        /// The sticky bit (octal 1000).
        /// </summary>
        S_ISVTX = 0x200,

        /// <summary>
        /// Set group ID on execution (octal 2000).
        /// </summary>
        S_ISGID = 0x400,

        /// <summary>
        /// Set user ID on execution (octal 4000).
        /// </summary>
        S_ISUID = 0x800
    }
}
