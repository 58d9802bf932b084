using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

// The tests build licence objects to check the rules the controllers apply to them.
[assembly: InternalsVisibleTo("Dalrilor.WebDriver.Tests")]

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// A licence that <see cref="LicenseInformation"/> has read from a licence file and verified.
    /// Only the loader creates one, from the signed body of a licence file.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="licenseToken">The token that identifies the licence.</param>
        /// <param name="expires">The moment the licence ends, or <see langword="null"/> if it does not end.</param>
        /// <param name="supportedApplicationTypes">The application types the licence grants.</param>
        /// <param name="deviceType">The kind of device the licence covers.</param>
        [JsonConstructor]
        internal License(Guid licenseToken, DateTimeOffset? expires, ApplicationType supportedApplicationTypes, DeviceType deviceType)
        {
            this.LicenseToken = licenseToken;
            this.Expires = expires;
            this.SupportedApplicationTypes = supportedApplicationTypes;
            this.DeviceType = deviceType;
        }

        /// <summary>
        /// Gets the token that identifies the licence.
        /// </summary>
        [JsonProperty("licenseToken")]
        public Guid LicenseToken { get; }

        /// <summary>
        /// Gets the moment the licence ends, or <see langword="null"/> if it does not end.
        /// </summary>
        [JsonProperty("expires")]
        public DateTimeOffset? Expires { get; }

        /// <summary>
        /// Gets the application types the licence grants, as a set of flags.
        /// </summary>
        [JsonProperty("supportedApplicationTypes")]
        public ApplicationType SupportedApplicationTypes { get; }

        /// <summary>
        /// Gets the kind of device the licence covers; <see cref="DeviceType.All"/> covers every kind.
        /// </summary>
        [JsonProperty("deviceType")]
        public DeviceType DeviceType { get; }
    }
}
