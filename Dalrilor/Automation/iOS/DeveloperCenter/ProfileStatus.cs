namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Defines the different states a provisioning profile can be in.
    /// </summary>
    internal enum ProfileStatus
    {
        /// <summary>
        /// The specified profile is active.
        /// </summary>
        Active = 0,

        /// <summary>
        /// The specified profile is expired.
        /// </summary>
        Expired = 1,

        /// <summary>
        /// The specified profile is invalid.
        /// </summary>
        Invalid = 2
    }
}
