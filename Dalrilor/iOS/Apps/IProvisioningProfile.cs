using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Maps the fields of a signed provisioning profile, whose payload is a property list wrapped
    /// in a signature.
    /// </summary>
    public interface IProvisioningProfile
    {
        /// <summary>
        /// A human-readable descriptive string. This is how you refer to the profile in your account.
        /// </summary>
        string AppIdName { get; set; }

        /// <summary>
        /// Apple ID prefix. See <a href="https://developer.apple.com/library/ios/documentation/General/Conceptual/AppStoreDistributionTutorial/AppIDs/AppIDs.html#//apple_ref/doc/uid/TP40012673-CH25-SW1">Apple ID prefix</a>
        /// for instructions.
        /// </summary>
        IEnumerable<string> ApplicationIdentifierPrefix { get; set; }

        /// <summary>
        /// Gets or sets the name of the platform. Observed values are ios, ipados, tvos, macos, and maccatalyst.
        /// </summary>
        IEnumerable<string> Platform { get; set; }

        /// <summary>
        /// The timestamp when this profile was created.
        /// This timestamp is formatted in RFC 3339 format.
        /// </summary>
        DateTime CreationDate { get; set; }

        /// <summary>
        /// Summaries of the certificates allowed to sign apps under this profile.
        /// </summary>
        IEnumerable<CertificateSummary> DeveloperCertificates { get; }

        IEntitlements Entitlements { get; }

        /// <summary>
        /// Expiration date as RFC 3339 formatted timestamp.
        /// </summary>
        DateTime ExpiriationDate { get; set; }

        /// <summary>
        /// A human-readable name of the profile such as Wildcard Development.
        /// Use this field to compare multiple provisioning profiles.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// When true, the profile is not tied to a device list and ProvisionedDevices may be empty.
        /// </summary>
        bool ProvisionsAllDevices { get; set; }

        IEnumerable<string> ProvisionedDevices { get; set; }

        /// <summary>
        /// A list, although entitlements carry a single team identifier string.
        /// </summary>
        IEnumerable<string> TeamIdentifier { get; set; }

        /// <summary>
        /// Observed to be the word 'Developer' for development profiles
        /// and 'Apple Distribution' for distribution profiles.
        /// </summary>
        string TeamName { get; set; }

        /// <summary>
        /// Gets or sets the Time-to-live (in days) of this profile.
        /// </summary>
        long TimeToLive { get; set; }

        /// <summary>
        /// The unique identifier for the profile. This value is what shows up in Xcode and Apple Configurator 2 as the name of the profile.
        /// </summary>
        Guid Uuid { get; set; }

        /// <summary>
        /// Gets or sets the version of this profile.
        /// </summary>
        long Version { get; set; }

        /// <summary>
        /// Gets or sets the raw data of the profile.
        /// </summary>
        byte[] SignedProfileData { get; set; }
    }
}
