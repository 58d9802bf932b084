/*
 * Exception that the locked-device error detection strategy treats as transient, so retry policies
 * using it repeat the operation.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Devices.iOS
{
    [Serializable]
    public class DeviceLockedException : Exception
    {
        public DeviceLockedException()
        {
        }

        public DeviceLockedException(string message) : base(message)
        {
        }

        public DeviceLockedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the serializable exception be rebuilt from serialized data.
        /// </summary>
        protected DeviceLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
