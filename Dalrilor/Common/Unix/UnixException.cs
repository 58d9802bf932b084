using System;
using System.Runtime.Serialization;

namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// Describes UNIX-related errors that occur while executing a UNIX command.
    /// </summary>
    public class UnixException : Exception
    {
        /// <summary>
        /// HResult holds the raw UnixError value, so the code survives even when caught as a plain
        /// Exception.
        /// </summary>
        public UnixException(UnixError error) : base(UnixMarshal.GetErrorMessage(error))
        {
            Error = error;
            this.HResult = (int)error;
        }

        protected UnixException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public UnixError Error { get; private set; }
    }
}
