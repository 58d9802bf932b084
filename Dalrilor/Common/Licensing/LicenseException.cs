using System;

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// The exception that is thrown when the licence does not allow an operation.
    /// </summary>
    public class LicenseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseException"/> class.
        /// </summary>
        /// <param name="message">The message that describes why the operation is not allowed.</param>
        public LicenseException(string message)
            : base(message)
        {
        }
    }
}
