namespace Dalrilor.Devices.Android.Mini
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an error related to MiniCap.
    /// </summary>
    [Serializable()]
    public class MiniException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiniException"/> class.
        /// </summary>
        public MiniException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        public MiniException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        /// <param name="inner">
        /// The exception that is the cause of the current exception.
        /// </param>
        public MiniException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniException"/> class.
        /// </summary>
        /// <param name="info">
        /// Contains the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// Contains the contextual information about the source or destination.
        /// </param>
        protected MiniException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
