using System;
using System.Runtime.Serialization;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// An exception that has occurred when communicating with an iOS device via Instruments..
    /// </summary>
    [Serializable]
    internal class InstrumentsException : Exception
    {
        public InstrumentsException()
        {
        }

        public InstrumentsException(string message) : base(message)
        {
        }

        public InstrumentsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InstrumentsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Holds details of the protocol-level error when the exception came from an error message.
        /// </summary>
        public DtxException DtxException { get; set; }
    }
}
