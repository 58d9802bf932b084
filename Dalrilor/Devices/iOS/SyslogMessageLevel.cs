namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// The level of a syslog message, as the device writes it between angle brackets (e.g.
    /// <c>&lt;Notice&gt;</c>).
    /// </summary>
    public enum SyslogMessageLevel
    {
        /// <summary>
        /// The level is not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// The system is unusable.
        /// </summary>
        Emergency,

        /// <summary>
        /// Action must be taken at once.
        /// </summary>
        Alert,

        /// <summary>
        /// A critical condition.
        /// </summary>
        Critical,

        /// <summary>
        /// An error.
        /// </summary>
        Error,

        /// <summary>
        /// A warning.
        /// </summary>
        Warning,

        /// <summary>
        /// A normal but significant condition.
        /// </summary>
        Notice,

        /// <summary>
        /// Information.
        /// </summary>
        Info,

        /// <summary>
        /// Debugging output.
        /// </summary>
        Debug,
    }
}
