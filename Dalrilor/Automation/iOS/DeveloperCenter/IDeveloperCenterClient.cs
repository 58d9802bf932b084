using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Every call is synchronous except Download. The team-scoped calls act for the session that
    /// Login opens.
    /// </summary>
    internal interface IDeveloperCenterClient
    {
        /// <summary>
        /// Logs in to the Apple Member Center for iOS.
        /// </summary>
        /// <param name="userName">The user name with which to log in.</param>
        /// <param name="password">The password with which to log in.</param>
        void Login(string userName, string password);

        /// <summary>
        /// Gets a list of iOS development teams associated with the currently logged in developer.
        /// </summary>
        /// <returns>
        /// A list of iOS development teams associated with the currently logged-in user.
        /// </returns>
        TeamListPropertyList GetTeams();

        /// <summary>
        /// Gets a list of registered iOS devices for the given team.
        /// </summary>
        /// <param name="teamId">The ID of the team for which to return the device.</param>
        /// <returns>A list of registered iOS devices.</returns>
        DeviceList GetDevices(string teamId);

        /// <summary>
        /// Adds a device id as a test device on the Apple Portal Server.
        /// </summary>
        /// <param name="udid">The iOS Device's UDID.</param>
        /// <param name="name">The name of the device.</param>
        /// <param name="teamId">The ID of the team to which to add the device.</param>
        /// <returns>
        /// The response from Apple when adding a device.
        /// </returns>
        DeveloperCenterJsonResponse AddDevice(string udid, string name, string teamId);

        /// <summary>
        /// A batch form of AddDevice. UDIDs and names are passed as separate arrays, and register
        /// is a string.
        /// </summary>
        DeveloperCenterJsonResponse AddDevices(string[] udids, string[] names, string register, string teamId);

        ProfileList GetProvisioningProfiles(string teamId);

        /// <summary>
        /// A single-certificate overload; the other overload also takes the devices to include in
        /// the profile.
        /// </summary>
        AddProvisioningProfileResponse AddProvisioningProfile(TeamsPropertyList team, string name, AppId appId, CertificateRequest certificate);

        AddProvisioningProfileResponse AddProvisioningProfile(TeamsPropertyList team, string name, AppId appId, IEnumerable<CertificateRequest> certificates, IEnumerable<Device> devices);

        /// <summary>
        /// Devices and certificates are passed here as ID strings, while AddProvisioningProfile
        /// takes Device and CertificateRequest objects.
        /// </summary>
        UpdateProvisioningProfileResponse UpdateProvisioningProfile(Profile profile, string teamId, IEnumerable<string> devices);

        UpdateProvisioningProfileResponse UpdateProvisioningProfile(Profile profile, string teamId, IEnumerable<string> devices, IEnumerable<string> certificates);

        /// <summary>
        /// Returns the same response type as AddProvisioningProfile.
        /// </summary>
        AddProvisioningProfileResponse GetProvisioningProfile(string teamId, string provisioningProfileId);

        AppIdList GetAppIds(string teamId);

        /// <summary>
        /// Creates an App ID with wildcard.
        /// </summary>
        /// <param name="teamId">The team on which to create the App ID.</param>
        /// <param name="name">The name of the new App ID.</param>
        /// <returns>The newly created App ID.</returns>
        AddAppIdResponse AddWildcardAppId(string teamId, string name);

        /// <summary>
        /// Gets a list of certificates for the logged-in user.
        /// </summary>
        /// <param name="teamId">The ID of the team for which to return all certificates.</param>
        /// <returns>A list of certificates</returns>
        CertificateRequestList GetCertificates(string teamId);

        /// <summary>
        /// Creates a new developer certificate, registered to the logged-in user.
        /// </summary>
        /// <param name="teamId">The team identifier.</param>
        /// <returns>A <see cref="DeveloperCenterJsonResponse"/> which contains information about the newly created certificate.</returns>
        DeveloperCenterJsonResponse CreateCertificate(string teamId);

        /// <summary>
        /// Revokes a certificate
        /// </summary>
        /// <param name="teamId">The ID of the team from which to revoke the certificate.</param>
        /// <param name="certificateType">The type of the certificate to revoke.</param>
        /// <param name="certificateId">The ID of the certificate to revoke.</param>
        /// <returns>A <see cref="RevokeCertificateResponse"/> which indicates whether the service call succeeded.</returns>
        RevokeCertificateResponse RevokeCertificate(string teamId, string certificateType, string certificateId);

        /// <summary>
        /// Submits a certificate request.
        /// </summary>
        /// <param name="teamId">The identifier of the team for which to submit the certificate request.</param>
        /// <param name="certificate">The signed certificate request (.csr file), encoded in base64</param>
        /// <param name="certificateType">The type of the certificate request.</param>
        SubmitCertificateRequestResponse UploadCertificate(string teamId, string certificate, string certificateType);

        /// <summary>
        /// The arguments come in the order certificate ID, type, team ID, while RevokeCertificate
        /// takes the team ID first.
        /// </summary>
        X509Certificate2 DownloadCertificate(string certificateId, string certificateType, string teamId);

        /// <summary>
        /// Takes no team ID, unlike most members.
        /// </summary>
        ListDownloadsResponse ListDownloads();

        /// <summary>
        /// The only asynchronous member. It writes into the given stream, reports progress as int
        /// values and observes the cancellation token.
        /// </summary>
        Task Download(DownloadFile file, Stream stream, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
