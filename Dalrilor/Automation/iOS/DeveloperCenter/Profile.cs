/*
 * Maps one provisioning profile as returned in Developer Center JSON: the app ID it covers, the
 * devices and certificates it includes, and the base64-encoded profile file itself. Devices and
 * certificates appear twice, once as full objects and once as lists of IDs, each bound to its own
 * JSON key. DistributionMethod is read from its string name by StringEnumConverter, and Uuid is
 * read from the upper-case UUID key into a Guid.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class Profile
    {
        /// <summary>
        /// Represents the ID of this provisioning profile.
        /// </summary>
        [JsonProperty("provisioningProfileId")]
        public string ProvisioningProfileId
        {
            get;
            set;
        }

        [JsonProperty("appId")]
        public AppId AppId
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the app ID's identifier as a plain string, separate from the nested AppId object,
        /// with each bound to its own key.
        /// </summary>
        [JsonProperty("appIdId")]
        public string AppIdId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of this developer profile.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status of this developer profile.
        /// </summary>
        [JsonProperty("status")]
        public ProfileStatus Status
        {
            get;
            set;
        }

        [JsonProperty("type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// StringEnumConverter matches the JSON string against the enum member names, so a string
        /// that matches no member fails deserialization.
        /// </summary>
        [JsonProperty("distributionMethod")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProfileDistributionMethod DistributionMethod
        {
            get;
            set;
        }

        [JsonProperty("proProPlatform")]
        public string ProPlatform
        {
            get;
            set;
        }

        [JsonProperty("proProSubPlatform")]
        public string ProSubPlatform
        {
            get;
            set;
        }

        [JsonProperty("version")]
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the expiry date of this developer profile.
        /// </summary>
        [JsonProperty("dateExpire")]
        public DateTime ExpiryDate
        {
            get;
            set;
        }

        [JsonProperty("managingApp")]
        public string ManagingApp
        {
            get;
            set;
        }

        [JsonProperty("devices")]
        public IEnumerable<Device> Devices
        {
            get;
            set;
        }

        [JsonProperty("deviceIds")]
        public IEnumerable<string> DeviceIds
        {
            get;
            set;
        }

        [JsonProperty("certificates")]
        public IEnumerable<Certificate> Certificates
        {
            get;
            set;
        }

        [JsonProperty("certificateIds")]
        public IEnumerable<string> CertificateIds
        {
            get;
            set;
        }

        /// <summary>
        /// Base64 text of the profile file. Decoding it gives the bytes a package stores under
        /// developer/profiles/ followed by FileName.
        /// </summary>
        [JsonProperty("encodedProfile")]
        public string EncodedProfile
        {
            get;
            set;
        }

        [JsonProperty("filename")]
        public string FileName
        {
            get;
            set;
        }

        [JsonProperty("UUID")]
        public Guid Uuid
        {
            get;
            set;
        }

        /// <summary>
        /// Shows the name with the profile ID in parentheses; for example, a profile named Dev with
        /// ID 42 prints as Dev (42).
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + ProvisioningProfileId + ")";
        }
    }
}
