namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// Starts a lockdown session.
    /// </summary>
    public class StartSessionMessage : LockdownMessage
    {
        /// <summary>
        /// Gets or sets the host ID from the pairing record.
        /// </summary>
        public string HostID { get; set; }

        /// <summary>
        /// Gets or sets the system BUID from the pairing record.
        /// </summary>
        public string SystemBUID { get; set; }
    }
}
