namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// No access modifier, so the enum is internal to its assembly.
    /// </summary>
    enum AppAction
    {
        /// <summary>
        /// The client is trying to start an application
        /// </summary>
        Start = 0,

        /// <summary>
        /// The client is trying to install an application
        /// </summary>
        Install = 1,
    }
}
