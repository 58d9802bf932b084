/*
 * Declares two exception classes that add no state beyond Exception, so callers can catch each
 * failure kind separately by type; each offers the usual message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Common.Android
{
    [Serializable]
    public class AndroidManifestException : Exception
    {
        public AndroidManifestException() { }
        public AndroidManifestException(string message) : base(message) { }
        public AndroidManifestException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Exception implements ISerializable, so serialization-based deserialization of this
        /// Serializable type calls this constructor.
        /// </summary>
        protected AndroidManifestException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AndroidResourcesException : Exception
    {
        public AndroidResourcesException() { }
        public AndroidResourcesException(string message) : base(message) { }
        public AndroidResourcesException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed for the same deserialization path as the manifest exception's constructor.
        /// </summary>
        protected AndroidResourcesException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
