/*
 * Holds the metadata of one configuration profile, including description, display name,
 * organization, removal flag, version and a UUID typed as a Guid.
 */
using System;

namespace Dalrilor.Devices.iOS.MobileConfig
{
    internal class ProfileMetadata
    {
        public string PayloadDescription
        {
            get;
            set;
        }

        public string PayloadDisplayName
        {
            get;
            set;
        }

        public string PayloadOrganization
        {
            get;
            set;
        }

        public bool PayloadRemovalDisallowed
        {
            get;
            set;
        }

        public Guid PayloadUUID
        {
            get;
            set;
        }

        public int PayloadVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Returns PayloadDisplayName, which is null if that field was never set.
        /// </summary>
        public override string ToString()
        {
            return this.PayloadDisplayName;
        }
    }
}
