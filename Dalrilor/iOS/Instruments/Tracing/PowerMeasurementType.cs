namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// An enumeration of energy measurements types.
    /// </summary>
    public enum PowerMeasurementType : int
    {
        /// <summary>
        /// A change in the state of the device.
        /// </summary>
        PowerState = 0x00,

        /// <summary>
        /// A change in the battery level.
        /// </summary>
        Level = 0x01,

        /// <summary>
        /// A change in the Bluetooth state.
        /// </summary>
        Bluetooth = 0x02,

        /// <summary>
        /// A change in the network activity.
        /// </summary>
        NetworkActivity = 0x03,

        /// <summary>
        /// A change in the status of the GPS sensor.
        /// </summary>
        Gps = 0x04,

        /// <summary>
        /// A change in the activity of the device.
        /// </summary>
        Activity = 0x05,

        /// <summary>
        /// A change in the power source of the device.
        /// </summary>
        PowerSourceEvents = 0x06,

        /// <summary>
        /// A change in the Wi-Fi state.
        /// </summary>
        Wifi = 0x07,

        /// <summary>
        /// A change in the screen brightness.
        /// </summary>
        Brightness = 0x08
    }
}
