namespace Dalrilor.Common.Unix
{
    /// <summary>
    /// The errno values (Linux numbering) the project tests for. Other errno values convert to
    /// this type too, without a name.
    /// </summary>
    public enum UnixError : int
    {
        /// <summary>
        /// Resource temporarily unavailable; try again.
        /// </summary>
        EAGAIN = 11,
    }
}
