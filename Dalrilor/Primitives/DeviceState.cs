namespace Dalrilor.Primitives
{
    /// <summary>
    /// The state of a device, as its provider reports it.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// The state could not be determined.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device is known but cannot be reached.
        /// </summary>
        Offline,

        /// <summary>
        /// The device can be reached and is free to use.
        /// </summary>
        Online,

        /// <summary>
        /// The device can be reached but is in use.
        /// </summary>
        Busy,

        /// <summary>
        /// The device is booting.
        /// </summary>
        Booting,

        /// <summary>
        /// The device is connected, but not yet ready.
        /// </summary>
        Connected,

        /// <summary>
        /// The device is ready for automation: the same value as <see cref="Online"/>, the state
        /// an Android device reaches once it has booted.
        /// </summary>
        Ready = Online,

        /// <summary>
        /// The device (an emulator or simulator) is starting.
        /// </summary>
        Starting = Connected + 1,

        /// <summary>
        /// The device (an emulator or simulator) is running.
        /// </summary>
        Running,

        /// <summary>
        /// The device (an emulator or simulator) is stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// The device (an emulator or simulator) has stopped.
        /// </summary>
        Stopped,
    }
}
