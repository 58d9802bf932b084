namespace Dalrilor.WebDriver.State
{
    /// <summary>
    /// Describes the status of the current Dalrilor session.
    /// </summary>
    public enum SessionStatus
    {
        /// <summary>
        /// The current status of the session is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Dalrilor is currently setting up the session on a device.
        /// </summary>
        Creating,

        /// <summary>
        /// An application is currently being deployed on the device.
        /// </summary>
        Deploying,

        /// <summary>
        /// An application was not deployed correctly on the device.
        /// </summary>
        DeployFailed,

        /// <summary>
        /// The session is running.
        /// </summary>
        Running,

        /// <summary>
        /// The session is stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// The session did not stop correctly, but it is not running either.
        /// </summary>
        StopFailed,
    }
}
