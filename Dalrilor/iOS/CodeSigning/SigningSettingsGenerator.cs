using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Works out which developer identity (certificate) and provisioning profile of a developer
    /// profile can sign an app, or the device agent, for a device, and selects one of each.
    /// </summary>
    /// <remarks>
    /// Set the preferences on <see cref="Context"/>, then call <see cref="DeterminePreferences"/>
    /// and <see cref="Select"/>.
    /// </remarks>
    public class SigningSettingsGenerator
    {
        private readonly IDeveloperProfilePackage developerProfilePackage;
        private readonly bool checkRevocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="SigningSettingsGenerator"/> class.
        /// </summary>
        /// <param name="package">
        /// The app to sign, or <see langword="null"/> to sign the device agent.
        /// </param>
        /// <param name="developerProfilePackage">
        /// The developer profile holding the identities and provisioning profiles.
        /// </param>
        /// <param name="deviceId">
        /// The UDID of the device on which the app is installed.
        /// </param>
        /// <param name="checkRevocation">
        /// A value indicating whether certificates are checked for revocation.
        /// </param>
        public SigningSettingsGenerator(IIpaPackage package, IDeveloperProfilePackage developerProfilePackage, string deviceId, bool checkRevocation)
        {
            if (developerProfilePackage == null)
            {
                throw new ArgumentNullException(nameof(developerProfilePackage));
            }

            this.developerProfilePackage = developerProfilePackage;
            this.checkRevocation = checkRevocation;

            this.Context = new SigningContext()
            {
                TargetDeviceId = deviceId,
                AppId = package?.AppId,
                TeamIdentifier = package?.EmbeddedProvisioningProfile?.TeamIdentifier?.FirstOrDefault(),
                EmbeddedProvisioningProfileId = package?.EmbeddedProvisioningProfile?.Uuid ?? Guid.Empty,
            };

            foreach (var certificate in developerProfilePackage.IdentitySummaries)
            {
                this.Context.Certificates.Add(new EvaluatedItem<CertificateSummary>(certificate));
            }

            foreach (var profile in developerProfilePackage.AllProvisioningProfiles)
            {
                this.Context.ProvisioningProfiles.Add(new EvaluatedItem<IProvisioningProfile>(profile));
            }
        }

        /// <summary>
        /// Gets the context which holds the candidates, how they were evaluated and which were
        /// selected.
        /// </summary>
        public SigningContext Context { get; }

        /// <summary>
        /// Rejects the certificates and provisioning profiles that cannot be used, and marks the
        /// preferred ones.
        /// </summary>
        public void DeterminePreferences()
        {
            var now = DateTime.Now;

            foreach (var certificate in this.Context.Certificates)
            {
                certificate.RejectedReason = this.Evaluate(certificate.Item, now);
                certificate.PreferredReason = string.Equals(certificate.Item.Thumbprint, this.Context.PreferredCertificateThumbprint, StringComparison.OrdinalIgnoreCase) ? PreferredReason.UserPreference : PreferredReason.None;
            }

            var usableThumbprints = this.Context.Certificates.Where(c => c.RejectedReason == RejectedReason.None).Select(c => c.Item.Thumbprint).ToArray();

            foreach (var profile in this.Context.ProvisioningProfiles)
            {
                profile.RejectedReason = this.Evaluate(profile.Item, now, usableThumbprints);

                if (profile.Item.Uuid == this.Context.PreferredProvisioningProfileId)
                {
                    profile.PreferredReason = PreferredReason.UserPreference;
                }
                else if (profile.Item.Uuid == this.Context.EmbeddedProvisioningProfileId)
                {
                    profile.PreferredReason = PreferredReason.EmbeddedProvisioningProfile;
                }
                else
                {
                    profile.PreferredReason = PreferredReason.None;
                }
            }

            // A certificate that no usable provisioning profile lists cannot be used either.
            foreach (var certificate in this.Context.Certificates.Where(c => c.RejectedReason == RejectedReason.None))
            {
                if (!this.Context.ProvisioningProfiles.Any(p => p.RejectedReason == RejectedReason.None && Lists(p.Item, certificate.Item)))
                {
                    certificate.RejectedReason = RejectedReason.NoMatchingItem;
                }
            }
        }

        /// <summary>
        /// Selects one usable provisioning profile and one usable certificate it lists: the
        /// preferred ones first, then the profile that expires last.
        /// </summary>
        public void Select()
        {
            foreach (var item in this.Context.Certificates)
            {
                item.Selected = false;
            }

            foreach (var item in this.Context.ProvisioningProfiles)
            {
                item.Selected = false;
            }

            var certificates = this.Context.Certificates
                .Where(c => c.RejectedReason == RejectedReason.None)
                .OrderByDescending(c => c.PreferredReason != PreferredReason.None)
                .ToArray();

            var profile = this.Context.ProvisioningProfiles
                .Where(p => p.RejectedReason == RejectedReason.None && certificates.Any(c => Lists(p.Item, c.Item)))
                .OrderByDescending(p => p.PreferredReason == PreferredReason.UserPreference)
                .ThenByDescending(p => p.PreferredReason == PreferredReason.EmbeddedProvisioningProfile)
                .ThenByDescending(p => certificates.Any(c => c.PreferredReason != PreferredReason.None && Lists(p.Item, c.Item)))
                .ThenByDescending(p => p.Item.ExpiriationDate)
                .FirstOrDefault();

            if (profile == null)
            {
                return;
            }

            profile.Selected = true;
            certificates.First(c => Lists(profile.Item, c.Item)).Selected = true;
        }

        private static bool Lists(IProvisioningProfile profile, CertificateSummary certificate)
        {
            return profile.DeveloperCertificates != null
                && profile.DeveloperCertificates.Any(c => string.Equals(c.Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Matches an application identifier such as <c>TEAMID.com.example.*</c> against a bundle ID.
        /// </summary>
        private static bool MatchesAppId(string applicationIdentifier, string appId)
        {
            if (applicationIdentifier == null)
            {
                return false;
            }

            var dot = applicationIdentifier.IndexOf('.');
            var pattern = dot < 0 ? applicationIdentifier : applicationIdentifier.Substring(dot + 1);

            if (pattern.EndsWith("*", StringComparison.Ordinal))
            {
                return appId.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.Ordinal);
            }

            return string.Equals(pattern, appId, StringComparison.Ordinal);
        }

        private RejectedReason Evaluate(CertificateSummary summary, DateTime now)
        {
            var identity = this.developerProfilePackage.GetIdentityByThumbprint(summary.Thumbprint);

            if (identity == null || !identity.HasPrivateKey)
            {
                return RejectedReason.NoPrivateKey;
            }

            if (identity.NotAfter < now || identity.NotBefore > now)
            {
                return RejectedReason.Expired;
            }

            if (this.checkRevocation)
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                    chain.Build(identity);

                    if (chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.Revoked))
                    {
                        return RejectedReason.Revoked;
                    }
                }
            }

            return RejectedReason.None;
        }

        private RejectedReason Evaluate(IProvisioningProfile profile, DateTime now, string[] usableThumbprints)
        {
            if (profile.ExpiriationDate < now)
            {
                return RejectedReason.Expired;
            }

            if (!profile.ProvisionsAllDevices && (profile.ProvisionedDevices == null || !profile.ProvisionedDevices.Contains(this.Context.TargetDeviceId, StringComparer.OrdinalIgnoreCase)))
            {
                return RejectedReason.DeviceNotProvisioned;
            }

            if (this.Context.AppId != null && !MatchesAppId(profile.Entitlements?.ApplicationIdentifier, this.Context.AppId))
            {
                return RejectedReason.AppIdMismatch;
            }

            if (this.Context.GetTaskAllowRequired && profile.Entitlements?.GetTaskAllow != true)
            {
                return RejectedReason.GetTaskAllowMissing;
            }

            if (profile.DeveloperCertificates == null || !profile.DeveloperCertificates.Any(c => usableThumbprints.Contains(c.Thumbprint, StringComparer.OrdinalIgnoreCase)))
            {
                return RejectedReason.NoMatchingItem;
            }

            return RejectedReason.None;
        }
    }
}
