// Stand-in for Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling: the strategy that tells
// which exceptions a retry policy retries.
namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    using System;

    /// <summary>
    /// Decides whether an exception is transient, that is, worth another try.
    /// </summary>
    public interface ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Returns <see langword="true"/> when <paramref name="ex"/> is transient.
        /// </summary>
        bool IsTransient(Exception ex);
    }
}
