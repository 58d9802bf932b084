/*
 * Holds a detached, JSON-serialisable snapshot of a package: identity summaries are emitted as a
 * dictionary keyed by thumbprint and profiles as a list. Mutating members throw
 * InvalidOperationException, and lookups work only over the data assigned to its properties.
 */
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace Dalrilor.iOS.Apps
{
    public class DeveloperProfilePackageSummary : IDeveloperProfilePackage
    {
        /// <summary>
        /// Not serialised directly; IdentitySummaryDictionary exposes the same data under the
        /// identities key.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<CertificateSummary> IdentitySummaries { get; set; }

        [JsonIgnore]
        public IEnumerable<X509Certificate2> Identities { get; set; }

        /// <summary>
        /// Built anew on every read; Dictionary.Add throws if two summaries share a thumbprint, and
        /// a null IdentitySummaries makes enumeration throw.
        /// </summary>
        [JsonProperty("identities")]
        public Dictionary<string, CertificateSummary> IdentitySummaryDictionary
        {
            get
            {
                Dictionary<string, CertificateSummary> summaryDictionary = new Dictionary<string, CertificateSummary>();

                foreach (var certificate in this.IdentitySummaries)
                {
                    summaryDictionary.Add(certificate.Thumbprint, certificate);
                }

                return summaryDictionary;
            }
        }

        [JsonProperty("provisioningProfiles")]
        public IEnumerable<IProvisioningProfile> AllProvisioningProfiles { get; set; }

        /// <summary>
        /// The identity to which the app will be signed by default.
        /// </summary>
        public X509Certificate2 DefaultDevelopmentIdentity
        {
            // Reading this property always throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Always true, matching the throwing mutators below.
        /// </summary>
        public bool ReadOnly => true;

        public IProvisioningProfile AddProvisioningProfile(Stream stream)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        public void DeleteProvisioningProfile(IProvisioningProfile profile)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        public void DeleteProvisioningProfile(Guid uuid)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        public CertificateSummary AddCertificate(X509Certificate2 certificate)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        public void DeleteCertificate(string thumbprint)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        /// <summary>
        /// A null certificate yields an empty sequence; any other certificate throws.
        /// </summary>
        public IEnumerable<IProvisioningProfile> GetProvisioningProfiles(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return Array.Empty<IProvisioningProfile>();
            }

            throw new InvalidOperationException("This object is read-only");
        }

        public IProvisioningProfile GetProvisioningProfile(Guid provisioningProfileId)
        {
            return this.AllProvisioningProfiles
                .FirstOrDefault(p => p.Uuid == provisioningProfileId);
        }

        public void DeleteEntry(string name)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        public void CreateEntry(string name, Stream stream)
        {
            throw new InvalidOperationException("This object is read-only");
        }

        /// <summary>
        /// No default identity is kept, so this returns null for any serial number.
        /// </summary>
        public X509Certificate2 GetIdentity(string serialNumber = null)
        {
            return null;
        }

        /// <summary>
        /// Searches the Identities property, which is excluded from JSON, so it holds data only
        /// when assigned in memory.
        /// </summary>
        public X509Certificate2 GetIdentityByThumbprint(string thumbprint)
        {
            return this.Identities
                .SingleOrDefault(i => i.Thumbprint == thumbprint);
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
