/*
 * Drives a logged-in web session against the Apple Developer Center. Login follows the redirect to
 * the sign-in form and marks the client connected. After that, list methods fetch JSON into typed
 * lists, and mutating methods submit forms. Every team-scoped call rewrites its endpoint's query
 * with a teamId parameter through AddOrUpdateTeamId. Mutating calls first go through EnsureCsrf,
 * which captures the csrf and csrf_ts response headers once and caches them in fields that every
 * later form reuses. Any call before Login fails in EnsureConnected, and typed results pass
 * through ThrowOnError, so a nonzero service result code becomes a DeveloperCenterException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NScrape;
using static NScrape.WebResponseFactory;
using NScrape.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Collections;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DeveloperCenterClient : IDeveloperCenterClient
    {
        /// <summary>
        /// Used here only as the target reported by the SubmittingLoginRequest log event.
        /// </summary>
        internal static readonly Uri AuthenticateUri = new Uri(@"https://idmsa.apple.com/IDMSWebAuth/authenticate");
        /// <summary>
        /// Login succeeds only if the final response URL equals this exact URI, so the path must
        /// match character for character, including the trailing slash.
        /// </summary>
        internal static readonly Uri OverviewUri = new Uri(@"https://developer.apple.com/account/");
        internal static readonly Uri Root = new Uri(@"https://developer.apple.com/");
        /// <summary>
        /// Base against which Download resolves a relative RemoteUri.
        /// </summary>
        internal static readonly Uri DownloadRoot = new Uri(@"http://adcdownload.apple.com/");

        // Used to get the team ID
        internal static readonly Uri TeamsListUri = new Uri(@"https://developerservices2.apple.com/services/QH65B2/listTeams.action");

        /// <summary>
        /// Paging and sort settings are fixed in the query, so only the first page of up to 500
        /// records is requested. AddOrUpdateTeamId keeps these parameters and adds teamId.
        /// </summary>
        internal static readonly Uri DeviceListUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/device/listDevices.action?content-type=text/x-url-arguments&accept=application/json&userLocale=en_US&includeRemovedDevices=true&includeAvailability=true&pageSize=500&pageNumber=1&sort=name=asc");
        internal static readonly Uri AddDeviceUri = new Uri(@"https://developerservices2.apple.com/services/QH65B2/ios/addDevice.action?content-type=text/x-url-arguments&accept=application/json");
        
        internal static readonly Uri AddDevicesUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/device/addDevices.action?content-type=text/x-url-arguments&accept=application/json");
        internal static readonly Uri ValidateDevicesUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/device/validateDevices.action?content-type=text/x-url-arguments&accept=application/json");
        /// <summary>
        /// Loaded by Login to read the sign-in form. Its query string is used exactly as written.
        /// </summary>
        internal static readonly Uri LoginUri = new Uri(@"https://idmsa.apple.com/IDMSWebAuth/login?&appIdKey=891bd3417a7776362562d2197f89480a8547b108fd934911bcbea0110d07f757&path=%2F%2Fmembercenter%2Findex.action");

        internal static readonly Uri ProfileListUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/profile/listProvisioningProfiles.action?content-type=text/x-url-arguments&accept=application/json&includeInactiveProfiles=true&onlyCountLists=true&pageSize=500&pageNumber=1&sort=name=asc");
        internal static readonly Uri AppIdListUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/identifiers/listAppIds.action?content-type=text/x-url-arguments&accept=application/json&onlyCountLists=true&pageSize=500&pageNumber=1&sort=name=asc");
        /// <summary>
        /// The type filter, status and paging are fixed in the query, and only teamId is added at
        /// call time.
        /// </summary>
        internal static readonly Uri CertificateRequestListUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/certificate/listCertRequests.action?content-type=text/x-url-arguments&accept=application/json&types=5QPB9NHCEI,R58UK2EWSO,9RQEK7MSXA,LA30L5BJEU,BKLRAVXMGM,3BQKVH9I2X,Y3B2F3TYSI,3T2ZP62QW8,E5D663CMZW,4APLUP237T,T44PTHVNID,DZQUP8189Y,FGQUP4785Z,S5WE21TULA,FUOY7LWJET&certificateStatus=0&pageSize=500&pageNumber=1&sort=certRequestStatusCode=asc");
        internal static readonly Uri SubmitCertificateRequestUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/certificate/submitCertificateRequest.action?content-type=text/x-url-arguments&accept=application/json");
        internal static readonly Uri RevokeCertificateUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/certificate/revokeCertificate.action?content-type=text/x-url-arguments&accept=application/json");
        internal static readonly Uri AddAppIdUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/identifiers/addAppId.action?content-type=text/x-url-arguments&accept=application/json");
        internal static readonly Uri AddProvisioningProfileUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/profile/createProvisioningProfile.action?content-type=text/x-url-arguments&accept=application/json");
        /// <summary>
        /// Has no query. DownloadCertificate appends certificateId, type and teamId to it by string
        /// concatenation.
        /// </summary>
        internal static readonly Uri CertificateDownloadUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/certificate/downloadCertificateContent.action");
        internal static readonly Uri UpdateProvisioningProfileUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/profile/regenProvisioningProfile.action?content-type=text/x-url-arguments&accept=application/json");
        internal static readonly Uri GetProvisioningProfileUri = new Uri(@"https://developer.apple.com/services-account/QH65B2/account/ios/profile/getProvisioningProfile.action?content-type=text/x-url-arguments&accept=application/json&includeInactiveProfiles=true&onlyCountLists=false");
        /// <summary>
        /// Requested by ListDownloads without a teamId, unlike the team-scoped endpoints above.
        /// </summary>
        internal static readonly Uri ListDownloadsUri = new Uri("https://developer.apple.com/services-account/QH65B2/downloadws/listDownloads.action");

        /// <summary>
        /// The single web client that every request and form in this class goes through. EnsureCsrf
        /// also subscribes to its ProcessingResponse event.
        /// </summary>
        private readonly IWebClient client;
        /// <summary>
        /// Set only at the end of a successful Login and never cleared in this class.
        /// EnsureConnected checks it before every service call.
        /// </summary>
        private bool connected;
        /// <summary>
        /// The CSRF token and its timestamp, copied from response headers by FetchCsrfToken. Once
        /// both are non-null, EnsureCsrf stops refetching, whichever team they were fetched for.
        /// </summary>
        private string csrf;
        private string csrfTs;

        /// <summary>
        /// Runs once for the type and registers CreateXmlResponse for the plist content type in
        /// NScrape's shared factory table. The ContainsKey guard keeps Add from throwing a
        /// duplicate-key exception if the type is already registered.
        /// </summary>
        static DeveloperCenterClient()
        {
            // Add additional support for the plist Content-Type
            if (!SupportedContentTypes.ContainsKey("text/x-xml-plist"))
            {
                SupportedContentTypes.Add("text/x-xml-plist", CreateXmlResponse);
            }
        }

        public DeveloperCenterClient()
            : this(new WebClient())
        {
        }

        /// <summary>
        /// Accepts any IWebClient, so requests can be routed through a substitute. A null client is
        /// rejected immediately rather than failing on the first request.
        /// </summary>
        public DeveloperCenterClient(IWebClient webClient)
        {
            if (webClient == null)
            {
                throw new ArgumentNullException("webClient");
            }

            this.client = webClient;
        }

        /// <summary>
        /// Opens the overview page and checks where the redirects ended. If they ended on the login
        /// path, Login loads the login form (the element with id "command"), fills in the account
        /// name and password, and submits it. Otherwise the existing session is kept. Either way
        /// the final URL must equal OverviewUri, or the method throws and connected stays false.
        /// </summary>
        public void Login(string userName, string password)
        {
            // This request should redirect the user to an Apple login page
            var response = this.client.SendRequest(DeveloperCenterClient.OverviewUri);

            // A failed response may be an ExceptionWebResponse. For other failure types, the
            // as-cast and null-conditionals leave the message and the inner exception null.
            if (!response.Success)
            {
                var exceptionResponse = response as ExceptionWebResponse;
                DeveloperCenterClientEventSource.Instance.OpenOverviewFailed(DeveloperCenterClient.OverviewUri.ToString(), exceptionResponse?.Exception?.Message);

                throw new DeveloperCenterException($"Failed to trigger a log in to the Apple Developer Center using the {DeveloperCenterClient.OverviewUri} URL. {exceptionResponse?.Exception?.Message}", exceptionResponse?.Exception);
            }

            DeveloperCenterClientEventSource.Instance.OpenOverviewSucceeded(DeveloperCenterClient.OverviewUri.ToString(), response.ResponseUrl.AbsolutePath);

            // Only the path is compared, so the host and query of the login redirect are not
            // checked.
            if (response.ResponseUrl.AbsolutePath == "/IDMSWebAuth/login")
            {
                var responseForm = new BasicHtmlForm(this.client);
                responseForm.Load(DeveloperCenterClient.LoginUri, new KeyValuePair<string, string>("id", "command"));

                responseForm.SetInputControlValueById("accountname", userName);
                responseForm.SetInputControlValueById("accountpassword", password);

                DeveloperCenterClientEventSource.Instance.SubmittingLoginRequest(AuthenticateUri.ToString(), userName);

                response = responseForm.Submit();
            }

            DeveloperCenterClientEventSource.Instance.ValidatingLoginUrl(response.ResponseUrl.ToString(), DeveloperCenterClient.OverviewUri.ToString());

            // Any other final URL, for example a page still on the login path after the form is
            // submitted, ends up here.
            if (response.ResponseUrl != DeveloperCenterClient.OverviewUri)
            {
                throw new DeveloperCenterException($"Failed to log in to the Apple Developer Center as {userName}. The user was redirected to {response.ResponseUrl}, but the {DeveloperCenterClient.OverviewUri} was expected.");
            }

            this.connected = true;
        }

        /// <summary>
        /// Posts the team list form. Like the other read calls, this needs a session but no CSRF
        /// token.
        /// </summary>
        public TeamListPropertyList GetTeams()
        {
            this.EnsureConnected();

            var form = new TeamListForm(this.client, DeveloperCenterClient.TeamsListUri);
            var result = form.Submit();

            result.ThrowOnError();
            return result;
        }

        public DeviceList GetDevices(string teamId)
        {
            this.EnsureConnected();

            // GetData only casts and deserializes, so ThrowOnError is what turns a service-level
            // failure into an exception.
            var response = this.GetData<DeviceList>(DeveloperCenterClient.AddOrUpdateTeamId(DeviceListUri, teamId));
            response.ThrowOnError();
            return response;
        }

        /// <summary>
        /// Registers one device through the addDevice endpoint. The team id goes in both the query
        /// and the form.
        /// </summary>
        public DeveloperCenterJsonResponse AddDevice(string udid, string name, string teamId)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            var addDeviceForm = new AddDeviceForm(this.client, DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.AddDeviceUri, teamId));
            addDeviceForm.DeviceNumber = udid;
            addDeviceForm.Name = name;
            addDeviceForm.TeamId = teamId;

            var result = addDeviceForm.Submit();
            result.ThrowOnError();

            return result;
        }

        /// <summary>
        /// Registers devices in two steps. validateDevices checks the lists and reports each
        /// device's platform; addDevices then submits the same lists plus those platforms as device
        /// classes. names must line up with udids by index. Each array is joined into a bracketed
        /// list, so udids {"a","b"} becomes "[ a, b ]".
        /// </summary>
        public DeveloperCenterJsonResponse AddDevices(string[] udids, string[] names, string register, string teamId)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            var validateDevicesForm = new ValidateDevicesForm(this.client, DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.ValidateDevicesUri, teamId))
            {
                DeviceNumbers = "[ " + string.Join(", ", udids) + " ]",
                DeviceNames = "[ " + string.Join(", ", names) + " ]",
                Register = register,
                Csrf = this.csrf,
                CsrfTs = this.csrfTs
            };

            var validateResult = validateDevicesForm.Submit();
            // If validation returns a nonzero result code, no add request is sent.
            validateResult.ThrowOnError();

            var addDevicesForm = new AddDevicesForm(this.client, DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.AddDevicesUri, teamId))
            {
                DeviceNumbers = "[ " + string.Join(", ", udids) + " ]",
                DeviceNames = "[ " + string.Join(", ", names) + " ]",
                DeviceClasses = "[ " + string.Join(", ", validateResult.Devices.Select(d => d.DevicePlatform)) + " ]",
                Register = register,
                Csrf = this.csrf,
                CsrfTs = this.csrfTs
            };

            var result = addDevicesForm.Submit();
            result.ThrowOnError();

            return result;
        }

        public ProfileList GetProvisioningProfiles(string teamId)
        {
            this.EnsureConnected();

            var response = this.GetData<ProfileList>(DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.ProfileListUri, teamId));
            response.ThrowOnError();
            return response;
        }

        /// <summary>
        /// Fetches one profile by its id. The response type is shared with profile creation.
        /// </summary>
        public AddProvisioningProfileResponse GetProvisioningProfile(string teamId, string provisioningProfileId)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            var getProvisioningProfileForm = new GetProvisioningProfileForm(this.client, DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.GetProvisioningProfileUri, teamId));
            getProvisioningProfileForm.ProvisioningProfileId = provisioningProfileId;
            getProvisioningProfileForm.Csrf = this.csrf;
            getProvisioningProfileForm.CsrfTs = this.csrfTs;

            var result = getProvisioningProfileForm.Submit();
            result.ThrowOnError();

            return result;
        }

        /// <summary>
        /// Convenience overload that uses one certificate and every device currently registered to
        /// the team, at the cost of an extra GetDevices call. If the team has no devices, the inner
        /// overload throws ArgumentOutOfRangeException.
        /// </summary>
        public AddProvisioningProfileResponse AddProvisioningProfile(TeamsPropertyList team, string name, AppId appId, CertificateRequest certificate)
        {
            if (team == null)
            {
                throw new ArgumentNullException(nameof(team));
            }

            var devices = this.GetDevices(team.TeamId);

            return this.AddProvisioningProfile(team, name, appId, new[] { certificate }, devices.Devices);
        }

        public AddProvisioningProfileResponse AddProvisioningProfile(TeamsPropertyList team, string name, AppId appId, IEnumerable<CertificateRequest> certificates, IEnumerable<Device> devices)
        {
            if (team == null)
            {
                throw new ArgumentNullException(nameof(team));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (appId == null)
            {
                throw new ArgumentNullException(nameof(appId));
            }

            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            // Count() enumerates the sequence, and Select enumerates it again when the form is
            // built.
            if (devices.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(devices));
            }

            // Reduces the model objects to their ids before handing off to the private overload
            // that builds the form.
            return this.AddProvisioningProfile(team.TeamId, name, appId.AppIdId, certificates.Select(c => c.CertificateId), devices.Select(d => d.DeviceId));
        }

        /// <summary>
        /// Keeps the profile's current certificates and replaces only its device list.
        /// </summary>
        public UpdateProvisioningProfileResponse UpdateProvisioningProfile(Profile profile, string teamId, IEnumerable<string> devices)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            
            return this.UpdateProvisioningProfile(profile, teamId, devices, profile.CertificateIds);
        }

        public UpdateProvisioningProfileResponse UpdateProvisioningProfile(Profile profile, string teamId, IEnumerable<string> devices, IEnumerable<string> certificates)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Each required profile field is checked up front and reported with the profile's
            // Uuid, so a bad profile fails before any network call.
            if (profile.AppIdId == null)
            {
                throw new ArgumentOutOfRangeException(nameof(profile), string.Format("The profile {0} does not have an App ID.", profile.Uuid));
            }

            if (profile.DistributionMethod == ProfileDistributionMethod.Unknown)
            {
                throw new ArgumentOutOfRangeException(nameof(profile), string.Format("The profile {0} does not have a valid distribution method.", profile.Uuid));
            }

            if (profile.ProvisioningProfileId == null)
            {
                throw new ArgumentOutOfRangeException(nameof(profile), string.Format("The profile {0} does not have a valid provisioning profile ID.", profile.Uuid));
            }

            if (profile.Name == null)
            {
                throw new ArgumentOutOfRangeException(nameof(profile), string.Format("The profile {0} does not have a valid name.", profile.Uuid));
            }

            if (profile.Type == null)
            {
                throw new ArgumentOutOfRangeException(nameof(profile), string.Format("The profile {0} does not have a valid type.", profile.Uuid));
            }

            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            if (devices.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(devices), "At least one device must be specified");
            }

            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            if (certificates.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(certificates), "At least one certificate must be specified");
            }

            // The session and CSRF checks come after argument validation, so argument errors are
            // reported even when no one is logged in.
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            Uri requestUri = AddOrUpdateTeamId(UpdateProvisioningProfileUri, teamId);
            // Unlike the private AddProvisioningProfile, the ids are passed as sequences rather
            // than pre-joined strings, and no ContentType is set.
            var updateProvisioningProfileForm = new UpdateProvisioningProfileForm(this.client, requestUri)
            {
                AppIdId = profile.AppIdId,
                CertificateIds = certificates,
                DeviceIds = devices,
                DistributionType = profile.DistributionMethod,
                ProvisioningProfileId = profile.ProvisioningProfileId,
                ProvisioningProfileName = profile.Name,
                SubPlatform = profile.ProSubPlatform,
                ReturnFullObjects = false,
                Csrf = this.csrf,
                CsrfTs = this.csrfTs
            };

            var result = updateProvisioningProfileForm.Submit();
            result.ThrowOnError();

            return result;
        }

        public AppIdList GetAppIds(string teamId)
        {
            this.EnsureConnected();
            
            var response = this.GetData<AppIdList>(AddOrUpdateTeamId(AppIdListUri, teamId));
            response.ThrowOnError();
            return response;
        }

        /// <summary>
        /// Creates an App ID whose identifier is the bare "*" wildcard, under the given display
        /// name.
        /// </summary>
        public AddAppIdResponse AddWildcardAppId(string teamId, string name)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            Uri requestUri = AddOrUpdateTeamId(AddAppIdUri, teamId);
            var appIdForm = new AddAppIdForm(this.client, requestUri)
            {
                AppIdentifierString = "*",
                AppIdName = name,
                Type = "wildcard",
                WildcardIdentifier = "*",
                CsrfTs = this.csrfTs,
                Csrf = this.csrf,
                ContentType = "application/x-www-form-urlencoded"
            };

            var result = appIdForm.Submit();
            result.ThrowOnError();
            return result;
        }

        public CertificateRequestList GetCertificates(string teamId)
        {
            this.EnsureConnected();

            var response = this.GetData<CertificateRequestList>(AddOrUpdateTeamId(CertificateRequestListUri, teamId));
            response.ThrowOnError();
            return response;
        }

        /// <summary>
        /// The team id goes in both the query and the form body. The CSRF pair comes from
        /// EnsureCsrf just above.
        /// </summary>
        public RevokeCertificateResponse RevokeCertificate(string teamId, string certificateType, string certificateId)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            Uri requestUri = AddOrUpdateTeamId(RevokeCertificateUri, teamId);

            var revokeForm = new RevokeCertificateForm(this.client, requestUri)
            {
                Type = certificateType,
                CertificateId = certificateId,
                TeamId = teamId,
                CsrfTs = this.csrfTs,
                Csrf = this.csrf,
                ContentType = "application/x-www-form-urlencoded"
            };

            var result = revokeForm.Submit();
            result.ThrowOnError();
            return result;
        }

        /// <summary>
        /// Finds the team by id, ignoring case; Single throws if no team or more than one team
        /// matches. It then builds a certificate signing request from the team agent's email and
        /// full name with the country "US", and uploads the request as PEM text of the development
        /// type. GetTeams also enforces that the user is logged in.
        /// </summary>
        public DeveloperCenterJsonResponse CreateCertificate(string teamId)
        {
            var team = this.GetTeams().Teams.Single(t => string.Equals(t.TeamId, teamId, StringComparison.OrdinalIgnoreCase));
            CertificateRequestDetails details = CertificateRequestDetails.Create(team.TeamAgent.EMail, team.TeamAgent.FirstName + " " + team.TeamAgent.LastName, "US");
            return this.UploadCertificate(teamId, details.Request.GetPemEncoded(), CertificateType.Development);
        }

        /// <summary>
        /// certificate holds the signing request text, not a certificate. The same type value is
        /// sent in both the Type and Types fields.
        /// </summary>
        public SubmitCertificateRequestResponse UploadCertificate(string teamId, string certificate, string certificateType)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            Uri requestUri = AddOrUpdateTeamId(SubmitCertificateRequestUri, teamId);
            var addForm = new AddCertificateForm(this.client, requestUri)
            {
                CsrContent = certificate,
                Type = certificateType,
                Types = certificateType,
                CsrfTs = this.csrfTs,
                Csrf = this.csrf,
                ContentType = "application/x-www-form-urlencoded"
            };

            var result = addForm.Submit();
            result.ThrowOnError();
            return result;
        }

        /// <summary>
        /// The ids are inserted into the query exactly as given. Exception responses become a
        /// DeveloperCenterException, and any other non-binary response fails validation. The whole
        /// body is buffered in memory and loaded as an X509Certificate2.
        /// </summary>
        public X509Certificate2 DownloadCertificate(string certificateId, string certificateType, string teamId)
        {
            this.EnsureConnected();

            Uri requestUri = new Uri(DeveloperCenterClient.CertificateDownloadUri.ToString() + "?certificateId=" + certificateId + "&type=" + certificateType + "&teamId=" + teamId);
            WebResponse baseResponse = this.client.SendRequest(requestUri);

            if (baseResponse.ResponseType == WebResponseType.Exception)
            {
                // A direct cast is used because ResponseType has just confirmed this is an
                // exception response.
                var exceptionResponse = (ExceptionWebResponse)baseResponse;
                throw new DeveloperCenterException($"Failed to download the certificate {certificateId}. {exceptionResponse?.Exception?.Message}", exceptionResponse?.Exception);
            }

            WebResponseValidator.ValidateResponse(baseResponse, WebResponseType.Binary, "The certificate content was not sent as a binary response");
            using (var response = (BinaryWebResponse)baseResponse)
            {
                using (var responseStream = response.GetResponseStream())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        responseStream.CopyTo(memoryStream);
                        return new X509Certificate2(memoryStream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Casts the response directly to JsonWebResponse, so a reply that is not JSON surfaces as
        /// an InvalidCastException rather than a DeveloperCenterException.
        /// </summary>
        public ListDownloadsResponse ListDownloads()
        {
            this.EnsureConnected();

            WebResponse baseResponse = client.SendRequest(ListDownloadsUri);
            var response = JsonConvert.DeserializeObject<ListDownloadsResponse>(((JsonWebResponse)baseResponse).Json);
            response.ThrowOnError();
            return response;
        }

        /// <summary>
        /// Streams a file into the caller's stream, which is neither flushed nor disposed here. The
        /// response body is read in 81920-byte chunks, and each chunk is written before the next
        /// read. Both reads and writes observe cancellationToken.
        /// </summary>
        public async Task Download(DownloadFile file, Stream stream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var remoteUri = file.RemoteUri;
            if (!remoteUri.IsAbsoluteUri)
            {
                remoteUri = new Uri(DeveloperCenterClient.DownloadRoot, remoteUri);
            }

            // Disk image responses must be treated as binary, or the cast below yields null. The
            // registration goes into the same shared table as the static constructor's and stays
            // for the life of the process.
            if (!SupportedContentTypes.ContainsKey("application/x-apple-diskimage"))
            {
                SupportedContentTypes.Add("application/x-apple-diskimage", CreateBinaryResponse);
            }

            var request = new GetWebRequest(remoteUri);
            request.Headers.Add("Upgrade-Insecure-Requests", "1");

            WebResponse baseResponse = client.SendRequest(request);

            // Any non-binary response, including an exception response, ends in a
            // DeveloperCenterException that carries no inner exception.
            BinaryWebResponse response = baseResponse as BinaryWebResponse;

            if (response == null)
            {
                throw new DeveloperCenterException($"Failed to get the file at {remoteUri}.");
            }

            using (response)
            {
                using (var responseStream = response.GetResponseStream())
                {
                    var buffer = new byte[81920];
                    var totalBytesRead = 0;
                    int bytesRead;

                    while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
                    {
                        await stream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                        totalBytesRead += bytesRead;

                        if (progress != null)
                        {
                            // Progress is the percentage of file.FileSize written so far. For
                            // example, 40960 of 163840 bytes reports 25.
                            progress.Report((int)(((double)totalBytesRead / (double)file.FileSize) * 100));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the profile list request with FetchCsrfToken temporarily attached to
        /// ProcessingResponse, so that the handler can copy the CSRF headers. The response body is
        /// not used. If either header is still missing afterwards, the next call repeats the fetch.
        /// </summary>
        protected void EnsureCsrf(string teamId)
        {
            this.EnsureConnected();

            // Both values are required, because every form sends the token and its timestamp
            // together.
            if (this.csrf != null && this.csrfTs != null)
            {
                return;
            }

            this.client.ProcessingResponse += this.FetchCsrfToken;
            var response = (JsonWebResponse)this.client.SendRequest(DeveloperCenterClient.AddOrUpdateTeamId(DeveloperCenterClient.ProfileListUri, teamId), string.Empty);
            this.client.ProcessingResponse -= this.FetchCsrfToken;
        }

        protected void EnsureConnected()
        {
            if (!this.connected)
            {
                throw new System.InvalidOperationException("You must first log in.");
            }
        }

        /// <summary>
        /// Parses the query and sets or replaces teamId, keeping the other parameters. For example,
        /// "…?pageSize=500" with teamId "T1" becomes "…?pageSize=500&amp;teamId=T1". The query is
        /// then re-serialized with URL encoding.
        /// </summary>
        private static Uri AddOrUpdateTeamId(Uri url, string teamId)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (teamId == null)
            {
                throw new ArgumentNullException(nameof(teamId));
            }

            var queryParameters = HttpUtility.ParseQueryString(url.Query);
            queryParameters["teamId"] = teamId;

            var uriBuilder = new UriBuilder(url)
            {
                Query = queryParameters.ToString()
            };

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Each header name is checked with a case-sensitive Contains. A value is copied only if
        /// its header is present, so a response without CSRF headers leaves the cached values
        /// untouched.
        /// </summary>
        private void FetchCsrfToken(object sender, ProcessingResponseEventArgs e)
        {
            if (e.Response.Headers.AllKeys.OfType<string>().Contains("csrf"))
            {
                this.csrf = e.Response.Headers["csrf"];
            }

            if (e.Response.Headers.AllKeys.OfType<string>().Contains("csrf_ts"))
            {
                this.csrfTs = e.Response.Headers["csrf_ts"];
            }
        }

        /// <summary>
        /// Joins the ids into bracketed list strings, for example "[ c1, c2 ]". The distribution
        /// type is fixed to "limited".
        /// </summary>
        private AddProvisioningProfileResponse AddProvisioningProfile(string teamId, string name, string appIdId, IEnumerable<string> certificateIds, IEnumerable<string> deviceIds)
        {
            this.EnsureConnected();
            this.EnsureCsrf(teamId);

            Uri requestUri = AddOrUpdateTeamId(AddProvisioningProfileUri, teamId);
            var addProvisioningProfileForm = new AddProvisioningProfileForm(this.client, requestUri)
            {
                AppIdId = appIdId,
                CertificateIds = "[ " + string.Join(", ", certificateIds) + " ]",
                DeviceIds = "[ " + string.Join(", ", deviceIds) + " ]",
                DistributionType = "limited",
                ProvisioningProfileName = name,
                CsrfTs = this.csrfTs,
                Csrf = this.csrf,
                ContentType = "application/x-www-form-urlencoded"
            };

            var result = addProvisioningProfileForm.Submit();
            result.ThrowOnError();
            return result;
        }
        

        /// <summary>
        /// Casts the response directly to JsonWebResponse, so a non-JSON reply throws
        /// InvalidCastException before anything is deserialized.
        /// </summary>
        private T GetData<T>(Uri uri)
        {
            WebResponse baseResponse = this.client.SendRequest(uri, string.Empty);
            return JsonConvert.DeserializeObject<T>(((JsonWebResponse)baseResponse).Json);
        }
    }
}
