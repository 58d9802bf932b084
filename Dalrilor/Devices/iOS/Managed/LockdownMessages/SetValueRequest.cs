namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// Writes a value on the device.
    /// </summary>
    public class SetValueRequest<T> : LockdownMessage
    {
        /// <summary>
        /// Gets or sets the domain of the value.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the key of the value.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the new value.
        /// </summary>
        public T Value { get; set; }
    }
}
