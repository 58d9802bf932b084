/*
 * Holds profile fields as plain settable properties for Json.NET to write and read. Certificates
 * take a detour: serializing reads DeveloperCertificatesDictionary, built from
 * DeveloperCertificates, and deserializing hands the parsed dictionary back through that
 * property's private setter, which fills DeveloperCertificates again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// JSON-serializable view of a profile. The JsonProperty strings, not the property names,
    /// define the serialized keys.
    /// </summary>
    public class ProvisioningProfileSummary : IProvisioningProfile
    {
        [JsonProperty("appIdName")]
        public string AppIdName { get; set; }

        [JsonProperty("aplicationIdentifierPrefix")]
        public IEnumerable<string> ApplicationIdentifierPrefix { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Serialized through DeveloperCertificatesDictionary instead.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<CertificateSummary> DeveloperCertificates { get; set; }

        /// <summary>
        /// Rebuilt on every read and keyed by Thumbprint. Two certificates with the same thumbprint
        /// make Add throw ArgumentException.
        /// </summary>
        [JsonProperty("developerCertificates", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, CertificateSummary> DeveloperCertificatesDictionary
        {
            get
            {
                Dictionary<string, CertificateSummary> certificatesByThumbprint = new Dictionary<string, CertificateSummary>();

                // A null DeveloperCertificates is read as an empty sequence, so the getter never
                // returns null and an unset list comes out as an empty dictionary.
                foreach (var certificate in this.DeveloperCertificates ?? new CertificateSummary[0])
                {
                    certificatesByThumbprint.Add(certificate.Thumbprint, certificate);
                }

                return certificatesByThumbprint;
            }
            // Json.NET calls this private setter because the property carries JsonProperty. With
            // ObjectCreationHandling.Replace it builds a new dictionary and assigns it here,
            // rather than filling the dictionary the getter returns, which is rebuilt on each read
            // and would be lost.
            private set
            {
                // Only the values are kept, so the JSON keys play no part after reading; each
                // certificate's own Thumbprint is used when the list is written again.
                this.DeveloperCertificates = value == null ? null : value.Values;
            }
        }

        [JsonProperty("entitlements")]
        public IEntitlements Entitlements { get; set; }

        [JsonProperty("expirationDate")]
        public DateTime ExpiriationDate { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("platform")]
        public IEnumerable<string> Platform { get; set; }

        [JsonProperty("provisionsAllDevices")]
        public bool ProvisionsAllDevices { get; set; }

        [JsonProperty("provisionedDevices")]
        public IEnumerable<string> ProvisionedDevices { get; set; }

        /// <summary>
        /// Kept out of the JSON output.
        /// </summary>
        [JsonIgnore]
        public byte[] SignedProfileData { get; set; }

        [JsonProperty("teamIdentifier")]
        public IEnumerable<string> TeamIdentifier { get; set; }

        [JsonProperty("teamName")]
        public string TeamName { get; set; }

        [JsonProperty("timeToLive")]
        public long TimeToLive { get; set; }

        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        /// <summary>
        /// Returns Name unchanged, so the result is null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
