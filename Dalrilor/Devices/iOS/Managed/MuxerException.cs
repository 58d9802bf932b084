using Dalrilor.Devices.iOS.Managed.MuxerMessages;
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Represents an error with the iOS muxer daemon or the communication with the muxer daemon.
    /// </summary>
    [Serializable]
    public class MuxerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerException"/> class.
        /// </summary>
        public MuxerException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message.
        /// </param>
        public MuxerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message.
        /// </param>
        /// <param name="errorCode">
        /// The error code returned by the iOS muxer, which led to this exception.
        /// </param>
        public MuxerException(string message, MuxerError errorCode)
            : base(message)
        {
            // Only this constructor sets ErrorCode; other constructors leave the enum default.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message.
        /// </param>
        /// <param name="inner">
        /// An inner exception that led to this exception.
        /// </param>
        public MuxerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected MuxerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the error code returned by the iOS muxer, which led to this exception.
        /// </summary>
        public MuxerError ErrorCode { get; private set; }
    }
}
