/*
 * Holds one iOS signing profile as a certificate thumbprint plus a provisioning profile id, and
 * resolves both against the developer profile package given at construction. The Certificate and
 * ProvisioningProfile getters return null when the package is missing, and the certificate getter
 * also returns null when the lookup throws a CryptographicException. CompleteOrchestrationSettings
 * copies both into an OrchestrationSettings and throws instead when either cannot be found.
 */
using Dalrilor.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.Runtime.iOS;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.WebDriver.State
{
    /// <summary>
    /// The settings for an iOS developer signing context.
    /// </summary>
    public class DeveloperProfileSettings : Runtime.iOS.ProfileSettings
    {
        /// <summary>
        /// May be null; each lookup below checks for that before using it.
        /// </summary>
        private readonly IDeveloperProfilePackage package;

        /// <summary>
        /// Gets or sets the unique id for the provisioning profile.
        /// </summary>
        public Guid ProvisioningProfileId { get; set; } = Guid.Empty;

        public DeveloperProfileSettings(IDeveloperProfilePackage package)
        {
            this.package = package;
        }

        public override string FileName { get; set; }

        public override X509Certificate2 Certificate
        {
            get
            {
                if (this.package == null)
                {
                    return null;
                }

                try
                {
                    // Looked up on every read, so changing IdentityThumbprint later changes what
                    // this returns.
                    return this.package.GetIdentityByThumbprint(this.IdentityThumbprint);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // Caught so that reading the property does not throw for an unreadable
                    // identity; CompleteOrchestrationSettings does not catch it and lets it
                    // propagate.
                    return null;
                }
            }
        }

        public override IProvisioningProfile ProvisioningProfile
        {
            get
            {
                if (this.package == null)
                {
                    return null;
                }

                // Unlike Certificate, exceptions from this lookup are not caught.
                return this.package.GetProvisioningProfile(this.ProvisioningProfileId);
            }
        }

        public string IdentityThumbprint { get; set; }

        protected override void CompleteOrchestrationSettings(OrchestrationSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (this.package == null)
            {
                throw new InvalidOperationException("No valid developer profile package could be found.");
            }

            // The certificate is checked before the profile, so when both are missing the missing
            // certificate is the one reported.
            value.Certificate = package.GetIdentityByThumbprint(this.IdentityThumbprint);

            if (value.Certificate == null)
            {
                throw new InvalidOperationException($"The developer profile package does not contain the code signing identity with thumbprint '{this.IdentityThumbprint}'.");
            }

            value.ProvisioningProfile = package.GetProvisioningProfile(this.ProvisioningProfileId);

            if (value.ProvisioningProfile == null)
            {
                throw new InvalidOperationException($"The developer profile package does not contain a the provisioning profile '{ProvisioningProfileId}'.");
            }
        }
    }
}
