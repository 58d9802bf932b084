/*
 * Serves as the abstract base for configuration payloads, giving every derived payload the shared
 * Payload* properties required by IConfigurationPayload.
 */
namespace Dalrilor.Devices.iOS.Mdm
{
    public abstract class ConfigurationPayload : IConfigurationPayload
    {
        public string PayloadType
        {
            get;
            set;
        }

        /// <summary>
        /// PayloadVersion is a plain int with no initializer, so it reads 0 until set, unlike
        /// ConfigurationProfile, where it defaults to 1.
        /// </summary>
        public int PayloadVersion
        {
            get;
            set;
        }

        public string PayloadIdentifier
        {
            get;
            set;
        }

        public string PayloadUUID
        {
            get;
            set;
        }

        public string PayloadDisplayName
        {
            get;
            set;
        }

        public string PayloadDescription
        {
            get;
            set;
        }

        public string PayloadOrganization
        {
            get;
            set;
        }
    }
}
