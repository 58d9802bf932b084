namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// A device registered on the portal. DeviceId is the portal ID passed to profile updates, and
    /// DeviceNumber holds the unique device identifier.
    /// </summary>
    internal class Device
    {
        /// <summary>
        /// Gets or sets the ID of the device.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique device identifier.
        /// </summary>
        public string DeviceNumber { get; set; }

        /// <summary>
        /// Gets or sets the operating system of the device.
        /// </summary>
        public string DevicePlatform { get; set; }

        /// <summary>
        /// Gets or sets the status of the device.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the device class of the device.
        /// </summary>
        public string DeviceClass { get; set; }

        /// <summary>
        /// Gets or sets the model of the device.
        /// </summary>
        public string Model { get; set; }

        public override string ToString()
        {
            // A null name or number becomes empty text in the concatenation.
            return this.Name + " (" + DeviceNumber + ")";
        }
    }
}
