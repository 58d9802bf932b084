namespace Dalrilor.Devices.iOS.MobileConfig
{
    /// <summary>
    /// Describes an iOS configuration profile in a human-readable way.
    /// </summary>
    internal class ProfileManifest
    {
        /// <summary>
        /// Gets or sets a description of the configuration profile.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration profile is active and in use.
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the string representation of this instance.
        /// </summary>
        /// <returns>
        /// This instance's <see cref="Description"/> property.
        /// </returns>
        public override string ToString()
        {
            // Returns null when Description is unset, so callers that format this value must allow
            // for null.
            return Description;
        }
    }
}
