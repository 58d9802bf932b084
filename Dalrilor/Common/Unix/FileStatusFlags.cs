using System;

namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// The valid values to be used for the <c>st_flags</c> field on MacOS,
    /// returned from the <see cref="SystemCalls.Stat(string, out SystemCalls.stat)"/> system
    /// call, or to be set using the <see cref="SystemCalls.Chflags(string, FileStatusFlags)"/> system call.
    /// </summary>
    [Flags]
    internal enum FileStatusFlags : int
    {
        None = 0x0,

        /// <summary>
        /// Only this flag is defined here; None means no flags are set.
        /// </summary>
        HasBirthTime = 0x00000001
    }
}
