namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// Starts a service on the device.
    /// </summary>
    public class StartServiceRequest : LockdownMessage
    {
        /// <summary>
        /// Gets or sets the name of the service to start.
        /// </summary>
        public string Service { get; set; }
    }
}
