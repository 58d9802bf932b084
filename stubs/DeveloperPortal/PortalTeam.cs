// Stand-in for Apple's developer portal (a sign-in web service that can't be had here): the state of
// one account and its team, and the certificates and provisioning profiles issued for it with keys
// the stand-in makes itself. Written from the requests the project's portal client sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DeveloperPortal
{
    /// <summary>
    /// An account, its team and what was registered, issued and made for the team.
    /// </summary>
    public class PortalTeam
    {
        internal PortalTeam(string accountName, string password, string firstName, string lastName)
        {
            this.AccountName = accountName;
            this.Password = password;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.TeamId = PortalTeam.NewId(10);
            this.TeamMemberId = PortalTeam.NewId(10);
        }

        public string AccountName { get; }

        public string Password { get; }

        public string FirstName { get; }

        public string LastName { get; }

        public string TeamId { get; }

        public string TeamMemberId { get; }

        public string TeamName => this.FirstName + " " + this.LastName;

        /// <summary>
        /// Gets the registered devices: portal ID, name, UDID.
        /// </summary>
        public List<(string Id, string Name, string Udid)> Devices { get; } = new List<(string, string, string)>();

        /// <summary>
        /// Gets the App IDs: portal ID, name, identifier (<c>*</c> for a wildcard).
        /// </summary>
        public List<(string Id, string Name, string Identifier)> AppIds { get; } = new List<(string, string, string)>();

        /// <summary>
        /// Gets the certificates issued and not revoked: portal ID, type, certificate.
        /// </summary>
        public List<(string Id, string Type, X509Certificate2 Certificate)> Certificates { get; } = new List<(string, string, X509Certificate2)>();

        /// <summary>
        /// Gets the provisioning profiles.
        /// </summary>
        public List<PortalProfile> Profiles { get; } = new List<PortalProfile>();

        internal static string NewId(int length)
        {
            const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Range(0, length).Select(_ => Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]).ToArray());
        }

        /// <summary>
        /// Issues a development certificate, signed by <paramref name="issuer"/>, for the key and
        /// common name of a PEM certificate signing request. The request's signature must verify.
        /// </summary>
        internal (string Id, string Type, X509Certificate2 Certificate) Issue(string csrPem, string type, X509Certificate2 issuer)
        {
            var csr = CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256);
            string commonName = csr.SubjectName.EnumerateRelativeDistinguishedNames()
                .FirstOrDefault(n => n.GetSingleElementType().Value == "2.5.4.3")?.GetSingleElementValue() ?? this.TeamName;

            string id = PortalTeam.NewId(10);
            var subjectBuilder = new X500DistinguishedNameBuilder();
            subjectBuilder.Add("0.9.2342.19200300.100.1.1", this.TeamMemberId);
            subjectBuilder.AddCommonName($"iPhone Developer: {commonName} ({id})");
            subjectBuilder.AddOrganizationalUnitName(this.TeamId);
            subjectBuilder.AddOrganizationName(this.TeamName);
            subjectBuilder.AddCountryOrRegion("US");
            var subject = subjectBuilder.Build();
            var request = new CertificateRequest(subject, csr.PublicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.3") }, true));

            byte[] serial = RandomNumberGenerator.GetBytes(8);
            serial[0] = (byte)((serial[0] & 0x7F) | 0x01);
            var certificate = request.Create(issuer, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1), serial);

            var issued = (id, type, certificate);
            this.Certificates.Add(issued);
            return issued;
        }
    }

    /// <summary>
    /// A provisioning profile of a team. Each (re)generation gives it a new UUID and signed content.
    /// </summary>
    public class PortalProfile
    {
        public string Id { get; } = PortalTeam.NewId(10);

        public string Name { get; set; }

        public string AppIdId { get; set; }

        public string DistributionMethod { get; set; }

        public List<string> DeviceIds { get; set; } = new List<string>();

        public List<string> CertificateIds { get; set; } = new List<string>();

        public Guid Uuid { get; private set; }

        public int Version { get; private set; }

        public DateTime Expires { get; private set; }

        /// <summary>
        /// Gets the CMS-signed property list, as a device reads it.
        /// </summary>
        public byte[] Content { get; private set; }

        public string FileName => new string(this.Name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()) + ".mobileprovision";

        /// <summary>
        /// Makes the profile's content anew from its App ID, devices and certificates, signed by
        /// <paramref name="signer"/>.
        /// </summary>
        internal void Generate(PortalTeam team, X509Certificate2 signer)
        {
            var appId = team.AppIds.Single(a => a.Id == this.AppIdId);
            var certificates = team.Certificates.Where(c => this.CertificateIds.Contains(c.Id)).Select(c => (object)c.Certificate.RawData).ToList();
            var devices = team.Devices.Where(d => this.DeviceIds.Contains(d.Id)).Select(d => (object)d.Udid).ToList();

            this.Uuid = Guid.NewGuid();
            this.Version++;
            this.Expires = DateTime.UtcNow.Date.AddYears(1);

            var plist = new Dictionary<string, object>()
            {
                { "AppIDName", appId.Name },
                { "ApplicationIdentifierPrefix", new List<object> { team.TeamId } },
                { "CreationDate", DateTime.UtcNow },
                { "DeveloperCertificates", certificates },
                {
                    "Entitlements", new Dictionary<string, object>()
                    {
                        { "application-identifier", team.TeamId + "." + appId.Identifier },
                        { "com.apple.developer.team-identifier", team.TeamId },
                        { "get-task-allow", true },
                        { "keychain-access-groups", new List<object> { team.TeamId + ".*" } },
                    }
                },
                { "ExpirationDate", this.Expires },
                { "Name", this.Name },
                { "ProvisionedDevices", devices },
                { "TeamIdentifier", new List<object> { team.TeamId } },
                { "TeamName", team.TeamName },
                { "TimeToLive", 365 },
                { "UUID", this.Uuid.ToString().ToUpperInvariant() },
                { "Version", 1 },
            };

            var signedCms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(PropertyListWriter.Write(plist))), false);
            signedCms.ComputeSignature(new CmsSigner(signer));
            this.Content = signedCms.Encode();
        }
    }
}
