using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// The property list inside a signed provisioning profile (<c>.mobileprovision</c>); see
    /// <see cref="SignedProvisioningProfile"/>, which reads it out of its signature.
    /// </summary>
    public class ProvisioningProfile : PropertyList, IProvisioningProfile
    {
        /// <summary>
        /// Parses the (unsigned) property list of a provisioning profile, read-only.
        /// </summary>
        /// <param name="stream">The property list.</param>
        public ProvisioningProfile(Stream stream)
            : base(stream)
        {
        }

        /// <inheritdoc/>
        public string AppIdName
        {
            get { return this.GetString("AppIDName"); }
            set { this.SetString("AppIDName", value); }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ApplicationIdentifierPrefix
        {
            get { return this.GetStringArray("ApplicationIdentifierPrefix"); }
            set { this.SetStringArray("ApplicationIdentifierPrefix", value); }
        }

        /// <inheritdoc/>
        public IEnumerable<string> Platform
        {
            get { return this.GetStringArray("Platform"); }
            set { this.SetStringArray("Platform", value); }
        }

        /// <inheritdoc/>
        public DateTime CreationDate
        {
            get { return this.GetDateTime("CreationDate"); }
            set { this.SetDate("CreationDate", value); }
        }

        /// <summary>
        /// Gets the summaries of the certificates (DER data in the <c>DeveloperCertificates</c> array)
        /// allowed to sign apps under this profile.
        /// </summary>
        public IEnumerable<CertificateSummary> DeveloperCertificates
        {
            get
            {
                return this.GetDataArray("DeveloperCertificates")
                    .Select(data =>
                    {
                        using (var certificate = new X509Certificate2(data))
                        {
                            return CertificateSummary.FromX509Certificate(certificate);
                        }
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Gets the entitlements the profile grants, or <c>null</c> when it has none.
        /// </summary>
        public IEntitlements Entitlements
        {
            get
            {
                var dict = this.GetDict("Entitlements");
                return dict == null ? null : new Entitlements(dict, this.ReadOnly);
            }
        }

        /// <inheritdoc/>
        public DateTime ExpiriationDate
        {
            get { return this.GetDateTime("ExpirationDate"); }
            set { this.SetDate("ExpirationDate", value); }
        }

        /// <inheritdoc/>
        public string Name
        {
            get { return this.GetString("Name"); }
            set { this.SetString("Name", value); }
        }

        /// <inheritdoc/>
        public bool ProvisionsAllDevices
        {
            get { return this.GetBoolean("ProvisionsAllDevices"); }
            set { this.SetBoolean("ProvisionsAllDevices", value); }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ProvisionedDevices
        {
            get { return this.GetStringArray("ProvisionedDevices"); }
            set { this.SetStringArray("ProvisionedDevices", value); }
        }

        /// <inheritdoc/>
        public IEnumerable<string> TeamIdentifier
        {
            get { return this.GetStringArray("TeamIdentifier"); }
            set { this.SetStringArray("TeamIdentifier", value); }
        }

        /// <inheritdoc/>
        public string TeamName
        {
            get { return this.GetString("TeamName"); }
            set { this.SetString("TeamName", value); }
        }

        /// <inheritdoc/>
        public long TimeToLive
        {
            get { return this.GetInt64("TimeToLive"); }
            set { this.SetLong("TimeToLive", value); }
        }

        /// <summary>
        /// Gets or sets the UUID of the profile; <see cref="Guid.Empty"/> when the profile has none.
        /// </summary>
        public Guid Uuid
        {
            get
            {
                var uuid = this.GetString("UUID");
                return uuid == null ? Guid.Empty : Guid.Parse(uuid);
            }

            set
            {
                this.SetString("UUID", value.ToString("D").ToUpperInvariant());
            }
        }

        /// <inheritdoc/>
        public long Version
        {
            get { return this.GetInt64("Version"); }
            set { this.SetLong("Version", value); }
        }

        /// <summary>
        /// Gets or sets the complete signed file this profile was read from; it is not part of the
        /// property list.
        /// </summary>
        public byte[] SignedProfileData { get; set; }

        /// <summary>
        /// Copies the profile into a <see cref="ProvisioningProfileSummary"/> for JSON output.
        /// </summary>
        /// <returns>The summary.</returns>
        public ProvisioningProfileSummary ToSummary()
        {
            return new ProvisioningProfileSummary()
            {
                AppIdName = this.AppIdName,
                ApplicationIdentifierPrefix = this.ApplicationIdentifierPrefix.ToArray(),
                CreationDate = this.CreationDate,
                DeveloperCertificates = this.DeveloperCertificates,
                Entitlements = ((Entitlements)this.Entitlements)?.ToSummary(),
                ExpiriationDate = this.ExpiriationDate,
                Name = this.Name,
                Platform = this.Platform.ToArray(),
                ProvisionsAllDevices = this.ProvisionsAllDevices,
                ProvisionedDevices = this.ProvisionedDevices.ToArray(),
                SignedProfileData = this.SignedProfileData,
                TeamIdentifier = this.TeamIdentifier.ToArray(),
                TeamName = this.TeamName,
                TimeToLive = this.TimeToLive,
                Uuid = this.Uuid,
                Version = this.Version
            };
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
