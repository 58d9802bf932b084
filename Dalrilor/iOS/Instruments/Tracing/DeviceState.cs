namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// An enumeration describing the state of the device.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// The state of the device is unknown, or could not be determined from the measurements
        /// received so far.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device is on.
        /// </summary>
        On,

        /// <summary>
        /// The device is off.
        /// </summary>
        Off
    }
}
