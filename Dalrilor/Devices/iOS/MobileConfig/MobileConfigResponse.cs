using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrilor.Devices.iOS.MobileConfig
{
    /// <summary>
    /// Represents a response from the 'com.apple.mobile.MCInstall' service. Contains a list of installed profiles.
    /// </summary>
    internal class MobileConfigResponse
    {
        /// <summary>
        /// Profile identifiers in the order given by the service.
        /// </summary>
        public Collection<string> OrderedIdentifiers
        {
            get;
            set;
        }

        public Dictionary<string, ProfileManifest> ProfileManifest
        {
            get;
            set;
        }

        public Dictionary<string, ProfileMetadata> ProfileMetadata
        {
            get;
            set;
        }

        /// <summary>
        /// "Acknowledged" on success. ListProfiles throws on any other value.
        /// </summary>
        public string Status
        {
            get;
            set;
        }
    }
}
