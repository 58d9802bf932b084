namespace Dalrilor.Devices.iOS.Mdm
{
    /// <summary>
    /// Plain record of one installed profile. The setters perform no checks, and Identifier and
    /// UUID are kept as unparsed strings.
    /// </summary>
    public class InstalledProfile
    {
        /// <summary>
        /// Gets or sets the PayloadIdentifier of the profile.
        /// </summary>
        public string Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PayloadDisplayName of the profile.
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is disallowed from removing the profile.
        /// </summary>
        public bool RemovalDisallowed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PayloadUUID of the profile.
        /// </summary>
        public string UUID
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public bool IsActive
        {
            get;
            set;
        }
    }
}
