namespace Dalrilor.Common.Unix
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Converts errno values to <see cref="UnixError"/> values, messages and exceptions.
    /// </summary>
    public static class UnixMarshal
    {
        /// <summary>
        /// Converts an errno value to a <see cref="UnixError"/>.
        /// </summary>
        /// <param name="errno">The errno value.</param>
        /// <returns>The matching <see cref="UnixError"/>.</returns>
        public static UnixError ToUnixError(int errno)
        {
            return (UnixError)errno;
        }

        /// <summary>
        /// Gets the system's description of an error.
        /// </summary>
        /// <param name="error">The error to describe.</param>
        /// <returns>The description, as given by strerror.</returns>
        public static string GetErrorMessage(UnixError error)
        {
            return Marshal.GetPInvokeErrorMessage((int)error);
        }

        /// <summary>
        /// Throws a <see cref="UnixException"/> for an error.
        /// </summary>
        /// <param name="error">The error to throw.</param>
        public static void ThrowExceptionForError(UnixError error)
        {
            throw new UnixException(error);
        }
    }
}
