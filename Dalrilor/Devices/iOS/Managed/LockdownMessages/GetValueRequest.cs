namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// Reads a value from the device.
    /// </summary>
    public class GetValueRequest : LockdownMessage
    {
        /// <summary>
        /// Gets or sets the domain of the value; <see langword="null"/> for the global domain.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the key of the value; <see langword="null"/> for the whole domain.
        /// </summary>
        public string Key { get; set; }
    }
}
