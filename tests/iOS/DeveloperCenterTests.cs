using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.Automation.iOS.DeveloperCenter;
using Dalrilor.Common.IO;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;
using Dalrilor.Common.Zip;
using DeveloperPortal;
using NScrape;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    /// <summary>
    /// Starts the portal stand-in and points the client's fixed portal addresses at it.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        /// <summary>
        /// Tests use the account added here to sign in, and the team it returns is the one their
        /// assertions inspect.
        /// </summary>
        public PortalFixture()
        {
            this.Portal = new PortalStandIn();
            this.Team = this.Portal.AddAccount("jane@example.com", "s3cret", "Jane", "Appleseed");
            foreach (string host in PortalStandIn.Hosts)
            {
                WebClient.HostMap[host] = this.Portal.Address;
            }
        }

        public PortalStandIn Portal { get; }

        public PortalTeam Team { get; }

        public void Dispose()
        {
            foreach (string host in PortalStandIn.Hosts)
            {
                // Removes only the entries this fixture added, leaving the static map without
                // them.
                WebClient.HostMap.Remove(host);
            }

            this.Portal.Dispose();
        }
    }

    /// <summary>
    /// The developer-center routes (wd/hub/dalrilor/developercenter/profile, initialize, update) through
    /// their modules and client, against the portal stand-in. The controller is not in the build yet.
    /// </summary>
    public class DeveloperCenterTests : IClassFixture<PortalFixture>
    {
        /// <summary>
        /// A device identifier used both for the profile module's device list and for direct
        /// registration.
        /// </summary>
        private const string Udid = "00008030-001A2B3C4D5E6F70";
        private readonly PortalFixture fixture;

        public DeveloperCenterTests(PortalFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ProfileInitializeAndUpdate_SignInThenStopAtTheLicenceCheck()
        {
            using (var file = new TempFile())
            using (var store = new MemoryStream())
            {
                // Creating and disposing an archive leaves an empty zip in the stream, which the
                // package then opens.
                ZipArchiveFactory.Create(store).Dispose();
                var package = new DeveloperProfilePackage(store, "profile-password", false);
                // The fixture is shared, so earlier tests may already have signed in; only the
                // three sign-ins below are counted.
                int signIns = this.fixture.Portal.SignIns;

                // As the profile route calls it: a new package file.
                Assert.Throws<LicenseException>(() => new CreateDeveloperProfileModule().Run(new CreateDeveloperProfileOptions()
                {
                    AccountName = "jane@example.com", AccountPassword = "s3cret", Password = "profile-password", File = file.FileName, RevokeExistingCertificates = true,
                }));

                // As the initialize route calls it: the injected package and the connected devices.
                Assert.Throws<LicenseException>(() => new CreateDeveloperProfileModule().Run(new CreateDeveloperProfileOptions()
                {
                    AccountName = "jane@example.com", AccountPassword = "s3cret", Password = "profile-password", DeveloperProfile = package, Devices = new[] { Udid }, RevokeExistingCertificates = true,
                }));

                // As the update route calls it.
                Assert.Throws<LicenseException>(() => new UpdateDeveloperProfileModule().Run(new UpdateDeveloperProfileOptions()
                {
                    AccountName = "jane@example.com", AccountPassword = "s3cret", DeveloperProfile = package,
                }));

                // Each signed in first; nothing was registered, issued or written past the check.
                Assert.Equal(signIns + 3, this.fixture.Portal.SignIns);
                // Together with the sign-in count, these show that each module signed in and then
                // stopped at the licence check, before it registered a device, issued a
                // certificate or wrote the package file.
                Assert.Empty(this.fixture.Team.Devices);
                Assert.Empty(this.fixture.Team.Certificates);
                // The module wrote nothing into the file before it threw.
                Assert.Equal(0, new FileInfo(file.FileName).Length);
            }
        }

        [Fact]
        public void SignIn_ListsTheAccountsTeam_AndNothingWorksBeforeIt()
        {
            var client = new DeveloperCenterClient();
            // Any call made before Login throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => client.GetTeams());

            // The address is typed in mixed case, yet sign-in succeeds, and the agent's address
            // below comes back as it was registered.
            client.Login("Jane@Example.com", "s3cret");
            var teams = client.GetTeams();

            // A result code of 0 is what a successful listing returns here.
            Assert.Equal(0, teams.ResultCode);
            var team = Assert.Single(teams.Teams);
            Assert.Equal(this.fixture.Team.TeamId, team.TeamId);
            Assert.Equal("jane@example.com", team.TeamAgent.EMail);
            Assert.Equal("Jane", team.TeamAgent.FirstName);
            Assert.Equal(this.fixture.Team.TeamMemberId, team.CurrentTeamMember.TeamMemberId);
        }

        [Fact]
        public void WrongPassword_IsTheLoginErrorOfClientAndModule()
        {
            // The error message names both the account and the authenticate path, so a failed
            // sign-in shows which account and which request were involved.
            var error = Assert.Throws<DeveloperCenterException>(() => new DeveloperCenterClient().Login("jane@example.com", "wrong"));
            Assert.Contains("Failed to log in to the Apple Developer Center as jane@example.com", error.Message);
            Assert.Contains("/IDMSWebAuth/authenticate", error.Message);

            // The module signs in before its licence check, so the sign-in error is what the route sees.
            using (var file = new TempFile())
            {
                // With a wrong password the module throws DeveloperCenterException, not
                // LicenseException, because its sign-in comes before the licence check.
                Assert.Throws<DeveloperCenterException>(() => new CreateDeveloperProfileModule().Run(new CreateDeveloperProfileOptions()
                {
                    AccountName = "jane@example.com", AccountPassword = "wrong", Password = "p", File = file.FileName,
                }));
            }
        }

        [Fact]
        public void CertificateRequest_IsIssuedForItsKey_ListedDownloadedAndRevoked()
        {
            var client = new DeveloperCenterClient();
            client.Login("jane@example.com", "s3cret");
            string teamId = this.fixture.Team.TeamId;

            // This builds a key pair and a certificate request for it; only the request,
            // PEM-encoded, goes to the portal.
            var details = CertificateRequestDetails.Create("jane@example.com", "Jane Appleseed", "US");
            var submitted = client.UploadCertificate(teamId, details.Request.GetPemEncoded(), CertificateType.Development);
            var certificate = client.DownloadCertificate(submitted.CertificateRequest.Certificate.CertificateId, CertificateType.Development, teamId);

            Assert.Contains("CN=iPhone Developer: Jane Appleseed", certificate.Subject);
            // ToByteArrayUnsigned gives the modulus without a sign byte, the same big-endian form
            // ExportParameters gives, so equal arrays mean the certificate was issued for the
            // request's key.
            Assert.Equal(((RsaKeyParameters)details.PrivateKey).Modulus.ToByteArrayUnsigned(), certificate.GetRSAPublicKey().ExportParameters(false).Modulus);

            // Single holds only while the shared team has no other certificates; the profile test
            // checks that its modules left none.
            var listed = Assert.Single(client.GetCertificates(teamId).CertificateRequests);
            Assert.Equal(certificate.SerialNumber, listed.SerialNum);
            Assert.Equal(this.fixture.Team.TeamMemberId, listed.OwnerId);

            // Revoking removes the certificate from the listing, so the shared team is back to no
            // certificates.
            client.RevokeCertificate(teamId, listed.CertificateTypeDisplayId, listed.CertificateId);
            Assert.Empty(client.GetCertificates(teamId).CertificateRequests);

            // The portal's refusal comes back as the exception ThrowOnError raises.
            var error = Assert.Throws<DeveloperCenterException>(() => client.RevokeCertificate(teamId, listed.CertificateTypeDisplayId, listed.CertificateId));
            // A second revoke of the same certificate is refused; the portal's result code comes
            // back on the exception.
            Assert.Equal(35, error.ResultCode);
        }

        [Fact]
        public void Device_IsRegisteredOnce_AndABadUdidIsRefused()
        {
            var client = new DeveloperCenterClient();
            client.Login("jane@example.com", "s3cret");
            string teamId = this.fixture.Team.TeamId;

            try
            {
                // The identifier is registered in lower case and then as given, and Single below
                // shows that the second call did not add it again.
                client.AddDeviceIfMissing(Udid.ToLowerInvariant(), "Jane's iPhone", teamId);
                client.AddDeviceIfMissing(Udid, "Jane's iPhone", teamId);

                var device = Assert.Single(client.GetDevices(teamId).Devices);
                Assert.Equal("Jane's iPhone", device.Name);
                Assert.True(client.ContainsDevice(Udid, teamId));

                // A four-character identifier is refused with DeveloperCenterException.
                Assert.Throws<DeveloperCenterException>(() => client.AddDevices(new[] { "1234" }, new[] { "short" }, "single", teamId));
            }
            finally
            {
                // Clears the shared team's devices, even when an assertion fails, because the
                // profile test expects the team to have none.
                this.fixture.Team.Devices.Clear();
            }
        }
    }
}
