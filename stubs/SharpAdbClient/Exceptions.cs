// Stands in for the SharpAdbClient library (not served by NuGet): the errors an adb server or
// device reports.

using System;

namespace SharpAdbClient.Exceptions
{
    /// <summary>
    /// An adb server or device refused a request (a FAIL reply) or answered out of protocol.
    /// </summary>
    public class AdbException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdbException"/> class.
        /// </summary>
        /// <param name="message">The message of the server or device.</param>
        public AdbException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The device refused a file operation for lack of permission.
    /// </summary>
    public class PermissionDeniedException : AdbException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionDeniedException"/> class.
        /// </summary>
        /// <param name="message">The message of the device.</param>
        public PermissionDeniedException(string message)
            : base(message)
        {
        }
    }
}
