/*
 * Carries only the type, version, identifier and UUID of a configuration profile, using the same
 * Configuration and 1 defaults as ConfigurationProfile.
 */
namespace Dalrilor.Devices.iOS.Mdm
{
    internal class ConfigurationProfileIdentifier
    {
        public string PayloadType { get; set; } = "Configuration";

        public int PayloadVersion { get; set; } = 1;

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
    }
}
