/*
 * Exception type that carries optional Reason and Detail strings alongside the usual message and
 * inner exception, and can be serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Automation.Calabash
{
    [Serializable()]
    public class FranklyException : Exception
    {
        public FranklyException()
        {
        }

        public FranklyException(string message)
            : base(message)
        {
        }

        public FranklyException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected FranklyException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        /// <summary>
        /// No constructor sets Reason or Detail, so both stay null until a caller assigns them.
        /// </summary>
        public string Reason { get; set; }
        public string Detail { get; set; }
    }
}
