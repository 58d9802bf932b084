using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Common.Zip;
using Dalrilor.iOS.Apps;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.X509;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Builds and updates developer profile packages through a portal client. The development
    /// identity goes under developer/identities and provisioning profiles go under
    /// developer/profiles.
    /// </summary>
    internal class DeveloperProfilePackageManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperProfilePackageManager" /> class.
        /// </summary>
        /// <param name="client">
        /// A <see cref="DeveloperCenterClient"/> instance representing a connection to the
        /// Apple Developer Portal.
        /// </param>
        /// <param name="license">
        /// A <see cref="LicenseInformation"/> instance containing the Dalrilor license activation key.
        /// </param>
        public DeveloperProfilePackageManager(IDeveloperCenterClient client, LicenseInformation license)
        {
            // The license check runs before the client null check, so an unlicensed caller gets
            // the licensing error even when client is null.
            license.EnsureLicensed(ApplicationType.DalrilorAutomationIosDeveloperCenter, DeviceType.All);

            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            this.Client = client;
        }

        /// <summary>
        /// Gets the client which is used to communicate with the Apple Developer Portal.
        /// </summary>
        public IDeveloperCenterClient Client { get; private set; }

        /// <summary>
        /// Creates a new developer profile package. The new developer profile package
        /// is written to <paramref name="path"/>.
        /// </summary>
        /// <param name="path">
        /// The path to which the developer profile package is to be saved.
        /// </param>
        /// <param name="password">
        /// The password of the new developer profile package.
        /// </param>
        public void Create(string path, string password)
        {
            // FileMode.Create truncates any existing file at path. The file is opened read-write
            // because the package must also read and seek.
            using (FileStream output = File.Open(path, FileMode.Create, FileAccess.ReadWrite))
            {
                this.Create(output, password);
            }
        }

        /// <summary>
        /// Creates a new developer profile package. The new developer profile package
        /// is written to <paramref name="stream"/>. If the user is a member of more than
        /// one team, an error is thrown.
        /// </summary>
        /// <param name="stream">
        /// The stream to which the developer profile package is to be written.
        /// </param>
        /// <param name="password">
        /// The password of the new developer profile package.
        /// </param>
        public void Create(Stream stream, string password)
        {
            TeamListPropertyList teams = this.Client.GetTeams();

            // Zero teams also fail this check, not only several, so Single below always finds
            // exactly one team.
            if (teams.Teams.Count() != 1)
            {
                throw new Exception("If you are member of more than one team, you must specificy for which team you want to create a developer package.");
            }

            this.Create(stream, teams.Teams.Single().TeamId, password);
        }

        /// <summary>
        /// Creates a new developer profile package. The new developer profile package
        /// is written to <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">
        /// The stream to which the developer profile package is to be written.
        /// </param>
        /// <param name="teamId">
        /// The account's Team ID.
        /// </param>
        /// <param name="password">
        /// The password of the new developer profile package.
        /// </param>
        /// <param name="revokeExistingCertificates">
        /// A value indicating whether to revoke development certificates on the Apple Developer Portal which
        /// are not in the new developer profile package.
        /// </param>
        public void Create(Stream stream, string teamId, string password, bool revokeExistingCertificates = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // The package is first written as an empty ZIP archive and then reopened on the same
            // stream, so the stream must support reading, writing and seeking.
            if (!stream.CanWrite || !stream.CanRead || !stream.CanSeek)
            {
                throw new ArgumentOutOfRangeException("stream");
            }

            // Start with an empty ZIP archive
            using (ZipArchiveFactory.Create(stream))
            {
            }

            // With leaveOpen false, disposing the package also disposes the caller's stream.
            using (DeveloperProfilePackage package = new DeveloperProfilePackage(stream, password, readOnly: false, ownsStream: true))
            {
                this.Initialize(package, teamId, password, revokeExistingCertificates);
            }
        }

        /// <summary>
        /// Initializes the specified developer profile package.
        /// </summary>
        /// <param name="package">
        /// The developer profile package to initialize.
        /// </param>
        /// <param name="teamId">
        /// The account's Team ID.
        /// </param>
        /// <param name="password">
        /// The password of the developer profile package.
        /// </param>
        /// <param name="revokeExistingCertificates">
        /// A value indicating whether to revoke existing development certificates on the Apple Developer Portal.
        /// </param>
        public void Initialize(IDeveloperProfilePackage package, string teamId, string password, bool revokeExistingCertificates = false)
        {
            // teamId is matched case-insensitively against the portal's team IDs.
            if (teamId == null)
            {
                throw new ArgumentNullException("teamId");
            }

            // Certificates are read before anything is uploaded so the member's existing
            // development certificates can be detected.
            CertificateRequestList certificateRequestList = this.Client.GetCertificates(teamId);

            TeamsPropertyList team = this.Client.GetTeams().Teams.Where(t => string.Equals(t.TeamId, teamId, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

            if (team == null)
            {
                throw new InvalidOperationException("There is no team with ID " + teamId);
            }

            string teamMemberId = team.CurrentTeamMember.TeamMemberId;

            // Only certificates of type "5QPB9NHCEI" owned by the signed-in team member count.
            // Certificates of other team members are never revoked here.
            CertificateRequest[] existingCertificates = certificateRequestList.CertificateRequests
                .Where(c => c.CertificateTypeDisplayId == CertificateType.Development && c.OwnerId == teamMemberId)
                .ToArray();

            // If such certificates exist and revokeExistingCertificates is false, the call fails
            // before anything is uploaded or written to the package.
            if (existingCertificates.Length > 0)
            {
                if (!revokeExistingCertificates)
                {
                    throw new InvalidOperationException("You already have at least one development certificate. You must revoke this certificate before you can create a new one.");
                }
                else
                {
                    foreach (CertificateRequest request in existingCertificates)
                    {
                        this.Client.RevokeCertificate(teamId, request.CertificateTypeDisplayId, request.CertificateId);
                    }
                }
            }

            // The team is looked up again. Single throws if no team, or more than one, matches
            // teamId.
            TeamsPropertyList currentTeam = this.Client.GetTeams().Teams.Single(t => string.Equals(t.TeamId, teamId, StringComparison.OrdinalIgnoreCase));
            // The request uses the team agent's e-mail and "FirstName LastName" with the country
            // fixed to "US". Only the PEM-encoded request is uploaded; its private key is kept for
            // the PKCS #12 store below.
            var certificateRequestDetails = CertificateRequestDetails.Create(currentTeam.TeamAgent.EMail, currentTeam.TeamAgent.FirstName + " " + currentTeam.TeamAgent.LastName, "US");
            SubmitCertificateRequestResponse submitCertificateRequestResponse = this.Client.UploadCertificate(teamId, certificateRequestDetails.Request.GetPemEncoded(), CertificateType.Development);

            // The certificate is fetched by the ID the portal assigned in the upload response.
            var certificate = this.Client.DownloadCertificate(submitCertificateRequestResponse.CertificateRequest.Certificate.CertificateId, CertificateType.Development, teamId);

            // Save the certificate
            var certificateThumbprint = certificate.Thumbprint;
            // The PKCS #12 store pairs the local private key with the issued certificate under one
            // alias.
            var p12 = new Pkcs12Store();

            // Convert the .Net certificate into a Bouncy Castle compatible certificate
            var chain = new[] { new X509CertificateEntry(DotNetUtilities.FromX509Certificate(certificate)) };
            // The thumbprint is both the key alias and the file name of the identity entry.
            p12.SetKeyEntry(certificateThumbprint, new AsymmetricKeyEntry(certificateRequestDetails.PrivateKey), chain);

            // Write the certificate to the developer profile
            string p12FilePath = "developer/identities/" + certificateThumbprint + ".p12";

            using (MemoryStream identityStream = new MemoryStream())
            {
                // The store is encrypted with the package password. A null password throws here,
                // after the certificate was already issued on the portal.
                p12.Save(identityStream, password.ToCharArray(), new SecureRandom());
                // Rewind so CreateEntry reads the serialized store from its start.
                identityStream.Position = 0;

                package.CreateEntry(p12FilePath, identityStream);
            }

            // An existing wildcard App ID is reused; a new one is added only when the team has
            // none.
            AppId iosAppId = this.Client.GetAppIds(teamId).AppIds.FirstOrDefault(a => a.IsWildCard);

            if (iosAppId == null)
            {
                iosAppId = this.Client.AddWildcardAppId(teamId, "Dalrilor iOS Wildcard App Id").AppId;
            }

            // Create a provisioning profile.
            string provisioningProfileName = "Dalrilor Provisioning Profile: *";
            // The profile is found by exact, case-sensitive name. SingleOrDefault throws if more
            // than one profile has this name.
            Profile provisioningProfile = this.Client.GetProvisioningProfiles(teamId).Profiles.SingleOrDefault(p => string.Equals(p.Name, provisioningProfileName));

            // Devices and certificates are read after the new certificate was issued, so the new
            // certificate is part of the list.
            var devices = this.Client.GetDevices(teamId).Devices;
            var certificates = this.Client.GetCertificates(teamId).CertificateRequests;

            // An existing profile is updated with every registered device and every certificate of
            // this type, not only the new certificate.
            if (provisioningProfile != null)
            {
                // Refresh the profile
                provisioningProfile = this.Client.GetProvisioningProfile(teamId, provisioningProfile.ProvisioningProfileId).ProvisioningProfile;
                provisioningProfile = this.Client.UpdateProvisioningProfile(
                    provisioningProfile,
                    teamId,
                    devices.Select(d => d.DeviceId),
                    certificates.Where(c => string.Equals(c.CertificateTypeDisplayId, CertificateType.Development, StringComparison.OrdinalIgnoreCase))
                        .Select(c => c.CertificateId))
                    .ProvisioningProfile;
            }
            else
            {
                // Otherwise a new profile is created for the wildcard App ID with all devices and
                // certificates of the team.
                provisioningProfile = this.Client.AddProvisioningProfile(
                    currentTeam,
                    provisioningProfileName,
                    iosAppId,
                    certificates,
                    devices).ProvisioningProfile;
            }

            // The entry name comes from the portal response. EncodedProfile is Base64 text and is
            // decoded into the entry.
            string provisioningProfileFilePath = "developer/profiles/" + provisioningProfile.FileName;

            using (MemoryStream provisioningProfileMemoryStream = new MemoryStream(Convert.FromBase64String(provisioningProfile.EncodedProfile)))
            {
                package.CreateEntry(provisioningProfileFilePath, provisioningProfileMemoryStream);
            }
        }

        /// <summary>
        /// Add a device to the specified developer profile package.
        /// </summary>
        /// <param name="package">
        /// The developer profile package to update.
        /// </param>
        /// <param name="device">
        /// The UDID of the device to add.
        /// </param>
        public void AddDevice(IDeveloperProfilePackage package, string device)
        {
            // Order of steps: check the package, then check the team, certificate and profile on
            // the portal, register the device, and finally rewrite the profile entry.
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (package.ReadOnly)
            {
                throw new ArgumentOutOfRangeException(nameof(package));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The package must already hold a development identity, as written by Initialize.
            X509Certificate2 identity = package.DefaultDevelopmentIdentity;

            if (identity == null)
            {
                throw new ArgumentOutOfRangeException(nameof(package), "The developer profile does not contain a development identity.");
            }

            // More than one provisioning profile for the identity makes SingleOrDefault throw.
            IProvisioningProfile provisioningProfile = package.GetProvisioningProfiles(identity).SingleOrDefault();

            if (provisioningProfile == null)
            {
                throw new ArgumentOutOfRangeException(nameof(package), "The developer profile does not contain a provisioning profile for the development identity.");
            }

            // Usually there is one team ID in the provisioning profile. That team ID can be used
            string teamId = provisioningProfile.TeamIdentifier.SingleOrDefault();

            // Verify that the current user is a member of the team which created the developer profile
            if (!this.Client.GetTeams().Teams.Any(t => string.Equals(teamId, t.TeamId, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"The current user is not a member of the {teamId} team");
            }

            // Verify that the certificate exists on the Apple Developer Portal
            if (!this.Client.GetCertificates(teamId).CertificateRequests.Any(c => string.Equals(c.SerialNum, identity.SerialNumber, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"The certificate {identity.SerialNumber} does not exist on the Apple Developer Portal");
            }

            // Verify that the provisioning profile exists on the portal
            Profile serverProvisioningProfile = this.Client.GetProvisioningProfiles(teamId).Profiles.SingleOrDefault(p => object.Equals(p.Uuid, provisioningProfile.Uuid));

            // Profiles are matched by UUID, not by name.
            if (serverProvisioningProfile == null)
            {
                throw new InvalidOperationException($"The provisioning profile with UDID {provisioningProfile.Uuid} does not exist on the Apple Developer Portal.");
            }

            // The later calls need the portal ID, not the UUID.
            string provisioningProfileId = serverProvisioningProfile.ProvisioningProfileId;

            // Get an updated copy of the provisioning profile
            Profile currentProvisioningProfile = this.Client.GetProvisioningProfile(teamId, provisioningProfileId).ProvisioningProfile;

            // Add the device
            this.Client.AddDeviceIfMissing(device, device, teamId);

            // Refresh the device list
            IEnumerable<string> devices = this.Client.GetDevices(teamId).Devices.Select(d => d.DeviceId);

            // Update the profile
            UpdateProvisioningProfileResponse updateProvisioningProfileResponse = this.Client.UpdateProvisioningProfile(currentProvisioningProfile, teamId, devices);

            // Update the developer profile package
            using (MemoryStream provisioningProfileMemoryStream = new MemoryStream(Convert.FromBase64String(updateProvisioningProfileResponse.ProvisioningProfile.EncodedProfile)))
            {
                package.DeleteEntry("developer/profiles/" + updateProvisioningProfileResponse.ProvisioningProfile.FileName);
                package.CreateEntry("developer/profiles/" + updateProvisioningProfileResponse.ProvisioningProfile.FileName, provisioningProfileMemoryStream);
            }
        }
    }
}
