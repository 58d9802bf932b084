namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Values of the <c>state</c> key of the application state notifications that the mobile
    /// notifications service sends.
    /// </summary>
    public enum AppStates
    {
        /// <summary>
        /// The application runs in the foreground and can take input.
        /// </summary>
        Ready = 8,
    }
}
