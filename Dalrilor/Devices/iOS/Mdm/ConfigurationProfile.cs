/*
 * Models a top-level configuration profile whose PayloadContent holds IConfigurationPayload items,
 * with PayloadType defaulting to Configuration and PayloadVersion to 1.
 */
using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS.Mdm
{
    public class ConfigurationProfile
    {
        public string PayloadType { get; set; } = "Configuration";

        public int PayloadVersion { get; set; } = 1;

        /// <summary>
        /// PayloadContent starts null, so a collection must be assigned before payloads can be
        /// added.
        /// </summary>
        public Collection<IConfigurationPayload> PayloadContent
        {
            get;
            set;
        }

        public string PayloadDisplayName
        {
            get;
            set;
        }

        public string PayloadIdentifier
        {
            get;
            set;
        }

        public bool PayloadRemovalDisallowed
        {
            get;
            set;
        }

        public string PayloadUUID
        {
            get;
            set;
        }
    }
}
