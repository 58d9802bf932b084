namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// The reason why a usable certificate or provisioning profile is chosen before others.
    /// </summary>
    public enum PreferredReason
    {
        /// <summary>
        /// The item is not preferred.
        /// </summary>
        None,

        /// <summary>
        /// The caller asked for this item.
        /// </summary>
        UserPreference,

        /// <summary>
        /// The provisioning profile is the one embedded in the app.
        /// </summary>
        EmbeddedProvisioningProfile,
    }
}
