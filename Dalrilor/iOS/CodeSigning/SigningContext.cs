using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Contains information required to codesign and install  an iOS application.
    /// </summary>
    public class SigningContext
    {
        /// <summary>
        /// Gets the certificates which can be used for codesigning an application.
        /// </summary>
        public Collection<EvaluatedItem<CertificateSummary>> Certificates
        {
            // The collection is created once and has only a getter. Callers fill and select items
            // in place rather than replacing it.
            get;
        } = new Collection<EvaluatedItem<CertificateSummary>>();

        /// <summary>
        /// Gets the provisioning profiles associated with this certificate.
        /// </summary>
        public Collection<EvaluatedItem<IProvisioningProfile>> ProvisioningProfiles
        {
            // Like Certificates, this collection is filled in place. Selection is marked on the
            // items themselves.
            get;
        } = new Collection<EvaluatedItem<IProvisioningProfile>>();

        /// <summary>
        /// Sets the UDID of the device on which the application needs to be installed.
        /// </summary>
        public string TargetDeviceId { get; set; }

        /// <summary>
        /// Sets the app ID of the application that needs to be installed.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Sets the best-guess team identifier for the app.
        /// </summary>
        public string TeamIdentifier { get; set; }

        /// <summary>
        /// Specifies whether the app needs the 'get-task-allow' entitlement (see https://developer.apple.com/library/archive/technotes/tn2415/_index.html#//apple_ref/doc/uid/DTS40012884-CH1-SECDEBUG).
        /// </summary>
        public bool GetTaskAllowRequired { get; set; }

        /// <summary>
        /// Gets the ID of the provisioning profile which is embedded in the IPA.
        /// </summary>
        public Guid EmbeddedProvisioningProfileId { get; set; }

        /// <summary>
        /// Gets or sets the preferred provisioning profile. If provisioning profile
        /// with this ID is in the set of valid provisioning profiles, it will be selected
        /// during code signing.
        /// </summary>
        public Guid PreferredProvisioningProfileId { get; set; }

        /// <summary>
        /// Gets or sets the preferred certificate. If a developer identity certificate with
        /// this thumbprint is in the set of valid developer identities, it will be selected
        /// during code signing.
        /// </summary>
        public string PreferredCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets the <see cref="IProvisioningProfile"/> that is selected for codesigning.
        /// </summary>
        public IProvisioningProfile SelectedProvisioningProfile
        {
            get
            {
                // This returns null when no profile is marked Selected. SingleOrDefault throws if
                // more than one is marked, so at most one may be selected at a time.
                return ProvisioningProfiles.SingleOrDefault(c => c.Selected)?.Item;
            }
        }

        /// <summary>
        /// Gets the <see cref="CertificateSummary"/> of the certificate that is selected for codesigning.
        /// </summary>
        public CertificateSummary SelectedCertificate
        {
            get
            {
                // This returns null when no certificate is marked Selected, and throws if more
                // than one is marked. Selection must therefore stay exclusive.
                return Certificates.SingleOrDefault(c => c.Selected)?.Item;
            }
        }

        /// <summary>
        /// Validates that a provisioning profile and certificate have been selected.
        /// </summary>
        /// <param name="appId">
        /// The application bundle identifier.
        /// </param>
        /// <param name="deviceId">
        /// The device identifier.
        /// </param>
        public void EnsureCertificateAndProfileSelected(string appId, string deviceId)
        {
            // Both a certificate and a profile must be selected before signing can go on. The app
            // and device ids are used only in the error message.
            if (SelectedCertificate == null || SelectedProvisioningProfile == null)
            {
                throw new InvalidOperationException($"Could not select a developer identity (certificate) and a provisioning profile to launch '{appId}' on the device with UDID '{deviceId}'.");
            }
        }
    }
}
