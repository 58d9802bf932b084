using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.iOS.Apps;

namespace Dalrilor.iOS
{
    /// <summary>
    /// The identities, provisioning profiles and options with which an app (and the device agent)
    /// is signed.
    /// </summary>
    public class CodeSignSettings
    {
        /// <summary>
        /// The subject of the root certificate of Apple's code signing certificates.
        /// </summary>
        private const string AppleRootSubject = "CN=Apple Root CA, OU=Apple Certification Authority, O=Apple Inc., C=US";

        /// <summary>
        /// Gets the Apple root certificate from the certificate stores of this machine, or
        /// <see langword="null"/> when no store holds it.
        /// </summary>
        public static X509Certificate2 DefaultRootCertificate => FindInStores(AppleRootSubject);

        /// <summary>
        /// Gets or sets the developer identity (with its private key) which signs the app.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate which issued <see cref="Certificate"/>.
        /// </summary>
        public X509Certificate2 IntermediateCertificate { get; set; }

        /// <summary>
        /// Gets or sets the root certificate of the chain.
        /// </summary>
        public X509Certificate2 RootCertificate { get; set; }

        /// <summary>
        /// Gets the certificates that are embedded in the signature next to <see cref="Certificate"/>:
        /// the intermediate and the root certificate, when set.
        /// </summary>
        public IEnumerable<X509Certificate2> CertificateChain => new[] { this.IntermediateCertificate, this.RootCertificate }.Where(c => c != null).ToArray();

        /// <summary>
        /// Gets or sets the provisioning profile which is embedded in the app.
        /// </summary>
        public IProvisioningProfile ProvisioningProfile { get; set; }

        /// <summary>
        /// Gets or sets the developer identity which signs the device agent.
        /// </summary>
        public X509Certificate2 DeviceAgentCertificate { get; set; }

        /// <summary>
        /// Gets or sets the provisioning profile of the device agent.
        /// </summary>
        public IProvisioningProfile DeviceAgentProvisioningProfile { get; set; }

        /// <summary>
        /// Gets or sets a library to inject into the app, or <see langword="null"/>.
        /// </summary>
        public Stream Dylib { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app is installed as it is, without signing it.
        /// </summary>
        public bool NoSign { get; set; }

        /// <summary>
        /// Gets or sets the signing time written into the signature; when not set, the current time is used.
        /// </summary>
        public DateTime? SigningTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app is recorded from before it is launched.
        /// </summary>
        public bool RecordingPrestart { get; set; }

        /// <summary>
        /// Gets the certificate which issued a certificate from the certificate stores of this
        /// machine.
        /// </summary>
        /// <param name="certificate">
        /// The certificate whose issuer to find.
        /// </param>
        /// <returns>
        /// The issuer, or <see langword="null"/> when no store holds it.
        /// </returns>
        public static X509Certificate2 GetIntermediateCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            return FindInStores(certificate.Issuer);
        }

        private static X509Certificate2 FindInStores(string subject)
        {
            foreach (var name in new[] { StoreName.CertificateAuthority, StoreName.Root })
            {
                foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
                {
                    using (var store = new X509Store(name, location))
                    {
                        try
                        {
                            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                        }
                        catch (System.Security.Cryptography.CryptographicException)
                        {
                            // This machine has no such store.
                            continue;
                        }

                        var match = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.SubjectName.Name == subject);

                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
            }

            return null;
        }
    }
}
