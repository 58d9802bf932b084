namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// Stops a lockdown session.
    /// </summary>
    public class StopSessionRequest : LockdownMessage
    {
        /// <summary>
        /// Gets or sets the ID of the session to stop.
        /// </summary>
        public string SessionID { get; set; }
    }
}
