namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Contains information about the touch capabilities of a device.
    /// </summary>
    public class MiniTouchArguments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiniTouchArguments"/> class.
        /// </summary>
        public MiniTouchArguments()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniTouchArguments"/> class.
        /// </summary>
        /// <param name="maxContacts">
        /// The maximum number of contacts supported by the device.
        /// </param>
        /// <param name="maxX">
        /// The maximum value that can be used for the X component of X / Y pair representing
        /// the physical location on the device.
        /// </param>
        /// <param name="maxY">
        /// The maximum value that can be used for the Y component of X / Y pair representing
        /// the physical location on the device.
        /// </param>
        /// <param name="maxPressure">
        /// The maximum pressure that can be applied to the device.
        /// </param>
        public MiniTouchArguments(int maxContacts, int maxX, int maxY, int maxPressure)
        {
            // Values are stored as given, with no range check. The parameterless constructor
            // leaves MaxContacts, MaxX, MaxY and MaxPressure at 0.
            this.MaxContacts = maxContacts;
            this.MaxX = maxX;
            this.MaxY = maxY;
            this.MaxPressure = maxPressure;
        }

        /// <summary>
        /// Gets or sets the maximum number of contacts supported by the device.
        /// </summary>
        public int MaxContacts { get; set; }

        /// <summary>
        /// Gets or sets the maximum value that can be used for the Y component of X / Y pair representing
        /// the physical location on the device.
        /// </summary>
        public int MaxY { get; set; }

        /// <summary>
        /// Gets or sets the maximum value that can be used for the X component of X / Y pair representing
        /// the physical location on the device.
        /// </summary>
        public int MaxX { get; set; }

        /// <summary>
        /// Gets or sets the maximum pressure that can be applied to the device.
        /// </summary>
        public int MaxPressure { get; set; }
    }
}
