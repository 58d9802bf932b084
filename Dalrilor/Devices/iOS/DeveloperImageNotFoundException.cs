/*
 * Exception thrown when no developer disk image matches a requested iOS version; besides the
 * standard exception constructors it has one that builds the message from a resource format string
 * and a Version.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Devices.iOS
{
    [Serializable]
    public class DeveloperImageNotFoundException : Exception
    {
        public DeveloperImageNotFoundException()
        {
        }

        /// <summary>
        /// The resource string is used as a composite format string with the version as its only
        /// argument, so a null version shows up as empty text in the message.
        /// </summary>
        public DeveloperImageNotFoundException(Version version)
            : base(string.Format(Dalrilor.iOS.Instruments.Properties.Resources.DeveloperImageNotFound, version))
        {
        }

        public DeveloperImageNotFoundException(string message) : base(message)
        {
        }

        public DeveloperImageNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DeveloperImageNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
