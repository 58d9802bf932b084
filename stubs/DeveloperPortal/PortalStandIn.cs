// Stand-in for Apple's developer portal (a sign-in web service that can't be had here): a small HTTP
// listener on 127.0.0.1 that answers the sign-in pages and the account service actions the project's
// portal client sends, from what it sends. The client's fixed portal addresses reach it through the
// NScrape stand-in's WebClient.HostMap (NSCRAPE_HOST_MAP); see Hosts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace DeveloperPortal
{
    /// <summary>
    /// The portal: accounts added with <see cref="AddAccount"/> sign in, and each gets one team.
    /// </summary>
    public sealed class PortalStandIn : IDisposable
    {
        private const string SessionCookie = "myacinfo";
        private const string OverviewUrl = "https://developer.apple.com/account/";
        private const string LoginUrl = "https://idmsa.apple.com/IDMSWebAuth/login?appIdKey=portal&path=%2F%2Fmembercenter%2Findex.action";

        private readonly HttpListener listener = new HttpListener();
        private readonly List<PortalTeam> teams = new List<PortalTeam>();
        private readonly ConcurrentDictionary<string, (PortalTeam Team, string Csrf, string CsrfTs)> sessions = new ConcurrentDictionary<string, (PortalTeam, string, string)>();
        private readonly object gate = new object();

        public PortalStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.Address = new Uri($"http://127.0.0.1:{port}/");
            this.listener.Prefixes.Add(this.Address.ToString());
            this.listener.Start();

            using (var key = RSA.Create(2048))
            {
                // Certificates and profiles here are signed by a self-signed authority made anew
                // for each instance, not by Apple's certification authorities. Nothing issued here
                // chains to an Apple root, and the key goes away with Dispose.
                var request = new CertificateRequest("CN=Developer Portal Stand-in Certification Authority, O=Stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.DigitalSignature, true));
                this.Authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            }

            Task.Run(this.Listen);
        }

        /// <summary>
        /// Gets the host names of the portal that the client's fixed addresses name.
        /// </summary>
        public static IReadOnlyList<string> Hosts { get; } = new[] { "idmsa.apple.com", "developer.apple.com", "developerservices2.apple.com" };

        /// <summary>
        /// Gets the address the stand-in listens on.
        /// </summary>
        public Uri Address { get; }

        /// <summary>
        /// Gets the certificate (with its key) that signs the certificates and profiles issued.
        /// </summary>
        public X509Certificate2 Authority { get; }

        /// <summary>
        /// Gets the number of successful sign-ins.
        /// </summary>
        public int SignIns { get; private set; }

        /// <summary>
        /// Adds an account, with a team of its own.
        /// </summary>
        public PortalTeam AddAccount(string accountName, string password, string firstName, string lastName)
        {
            // Each account gets exactly one team of its own, while a real Apple ID can belong to
            // several teams. Accounts, teams, sessions and everything issued live only in this
            // object's memory.
            var team = new PortalTeam(accountName, password, firstName, lastName);
            lock (this.gate)
            {
                this.teams.Add(team);
            }

            return team;
        }

        public void Dispose()
        {
            this.listener.Close();
            this.Authority.Dispose();
        }

        private static string[] ParseList(NameValueCollection form, string name)
        {
            // The ID lists come as "[ a, b ]" in one field, or as one field per value.
            return (form.GetValues(name) ?? Array.Empty<string>())
                .SelectMany(v => v.Trim('[', ']', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .ToArray();
        }

        private static object Error(int code, string message)
        {
            return new { resultCode = code, resultString = message, userString = message, creationTimestamp = DateTime.UtcNow, protocolVersion = "QH65B2" };
        }

        private static object Json(Dictionary<string, object> body)
        {
            body["resultCode"] = 0;
            body["creationTimestamp"] = DateTime.UtcNow;
            body["protocolVersion"] = "QH65B2";
            body["responseId"] = Guid.NewGuid();
            return body;
        }

        private async Task Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    lock (this.gate)
                    {
                        this.Answer(context.Request, context.Response);
                    }
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    this.Write(context.Response, "text/plain", Encoding.UTF8.GetBytes(ex.ToString()));
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            string sessionId = request.Cookies[PortalStandIn.SessionCookie]?.Value;
            this.sessions.TryGetValue(sessionId ?? string.Empty, out var session);

            switch (path)
            {
                case "/account/":
                    if (session.Team == null)
                    {
                        response.Redirect(PortalStandIn.LoginUrl);
                        return;
                    }

                    this.Write(response, "text/html", Encoding.UTF8.GetBytes("<html><body><h1>Overview</h1></body></html>"));
                    return;

                case "/IDMSWebAuth/login":
                    this.WriteLoginPage(response, null);
                    return;

                case "/IDMSWebAuth/authenticate":
                    // Sign-in here checks only the account name (ignoring case) and the password.
                    // There is no second verification step of the kind the real Apple ID sign-in
                    // can ask for.
                    var team = this.teams.FirstOrDefault(t => string.Equals(t.AccountName, form["appleId"], StringComparison.OrdinalIgnoreCase) && t.Password == form["accountPassword"]);
                    if (team == null)
                    {
                        // Apple shows the sign-in page again, at the address the form was sent to.
                        this.WriteLoginPage(response, "Your Apple ID or password was entered incorrectly.");
                        return;
                    }

                    string newSession = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    this.sessions[newSession] = (team, null, null);
                    this.SignIns++;
                    response.AppendHeader("Set-Cookie", $"{PortalStandIn.SessionCookie}={newSession}; Path=/; HttpOnly");
                    response.Redirect(PortalStandIn.OverviewUrl);
                    return;

                case "/services/QH65B2/listTeams.action":
                    this.WritePropertyList(response, session.Team);
                    return;

                case "/services-account/QH65B2/account/ios/certificate/downloadCertificateContent.action":
                    var issued = session.Team?.Certificates.FirstOrDefault(c => c.Id == request.QueryString["certificateId"] && session.Team.TeamId == request.QueryString["teamId"]);
                    if (issued?.Certificate == null)
                    {
                        response.StatusCode = 404;
                        return;
                    }

                    this.Write(response, "application/x-x509-ca-cert", issued.Value.Certificate.RawData);
                    return;
            }

            string action = path.Substring(path.LastIndexOf('/') + 1);
            if (session.Team == null || !path.StartsWith("/services", StringComparison.Ordinal))
            {
                this.WriteJson(response, session.Team == null ? PortalStandIn.Error(1100, "Your session has expired. Please log in.") : PortalStandIn.Error(9999, $"Unknown action {path}."));
                return;
            }

            if (!string.Equals(request.QueryString["teamId"], session.Team.TeamId, StringComparison.OrdinalIgnoreCase))
            {
                this.WriteJson(response, PortalStandIn.Error(1100, $"You are not a member of the team {request.QueryString["teamId"]}."));
                return;
            }

            if (action == "listProvisioningProfiles.action")
            {
                // The profile list hands out the CSRF tokens that every change must carry.
                session.Csrf ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                session.CsrfTs ??= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                this.sessions[sessionId] = session;
                response.AppendHeader("csrf", session.Csrf);
                response.AppendHeader("csrf_ts", session.CsrfTs);
            }
            else if (!action.StartsWith("list", StringComparison.Ordinal) && (session.Csrf == null || request.Headers["csrf"] != session.Csrf || request.Headers["csrf_ts"] != session.CsrfTs))
            {
                this.WriteJson(response, PortalStandIn.Error(1200, "The request is missing its CSRF tokens."));
                return;
            }

            this.WriteJson(response, this.Act(session.Team, action, form));
        }

        private object Act(PortalTeam team, string action, NameValueCollection form)
        {
            switch (action)
            {
                case "listDevices.action":
                    return PortalStandIn.Json(new Dictionary<string, object> { { "devices", team.Devices.Select(this.Device) } });

                case "validateDevices.action":
                case "addDevices.action":
                case "addDevice.action":
                    string[] udids = action == "addDevice.action" ? new[] { form["deviceNumber"] } : PortalStandIn.ParseList(form, "deviceNumbers");
                    string[] names = action == "addDevice.action" ? new[] { form["name"] } : PortalStandIn.ParseList(form, "deviceNames");
                    if (udids.Length == 0 || udids.Length != names.Length || udids.Any(u => u.Length < 20))
                    {
                        return PortalStandIn.Error(35, "The device numbers are not valid UDIDs.");
                    }

                    var devices = udids.Select((u, i) => team.Devices.FirstOrDefault(d => string.Equals(d.Udid, u, StringComparison.OrdinalIgnoreCase)) is var known && known.Id != null ? known : (PortalTeam.NewId(10), names[i], u)).ToList();
                    if (action != "validateDevices.action")
                    {
                        team.Devices.AddRange(devices.Where(d => !team.Devices.Contains(d)));
                    }

                    return PortalStandIn.Json(new Dictionary<string, object> { { "devices", devices.Select(this.Device) }, { "device", this.Device(devices[0]) } });

                case "listAppIds.action":
                    return PortalStandIn.Json(new Dictionary<string, object> { { "appIds", team.AppIds.Select(this.AppId) } });

                case "addAppId.action":
                    string identifier = form["type"] == "wildcard" ? form["wildcardIdentifier"] : form["appIdentifierString"];
                    if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(form["appIdName"]))
                    {
                        return PortalStandIn.Error(35, "An App ID needs a name and an identifier.");
                    }

                    var appId = (PortalTeam.NewId(10), form["appIdName"], identifier);
                    team.AppIds.Add(appId);
                    return PortalStandIn.Json(new Dictionary<string, object> { { "appId", this.AppId(appId) } });

                case "listCertRequests.action":
                    return PortalStandIn.Json(new Dictionary<string, object> { { "certRequests", team.Certificates.Select(c => this.CertificateRequest(team, c)) } });

                case "submitCertificateRequest.action":
                    if (form["type"] != form["types"] || string.IsNullOrEmpty(form["csrContent"]))
                    {
                        return PortalStandIn.Error(35, "The certificate request is incomplete.");
                    }

                    var issued = team.Issue(form["csrContent"], form["type"], this.Authority);
                    return PortalStandIn.Json(new Dictionary<string, object> { { "certRequest", this.CertificateRequest(team, issued) } });

                case "revokeCertificate.action":
                    var revoked = team.Certificates.Where(c => c.Id == form["certificateId"] && c.Type == form["type"]).ToList();
                    if (revoked.Count == 0)
                    {
                        return PortalStandIn.Error(35, $"There is no certificate {form["certificateId"]} of type {form["type"]}.");
                    }

                    team.Certificates.RemoveAll(revoked.Contains);
                    return PortalStandIn.Json(new Dictionary<string, object> { { "certRequests", revoked.Select(c => this.CertificateRequest(team, c)) } });

                case "listProvisioningProfiles.action":
                    return PortalStandIn.Json(new Dictionary<string, object> { { "provisioningProfiles", team.Profiles.Select(p => this.Profile(team, p, false)) } });

                case "getProvisioningProfile.action":
                    var found = team.Profiles.FirstOrDefault(p => p.Id == form["provisioningProfileId"]);
                    return found == null
                        ? PortalStandIn.Error(35, $"There is no provisioning profile {form["provisioningProfileId"]}.")
                        : PortalStandIn.Json(new Dictionary<string, object> { { "provisioningProfile", this.Profile(team, found, true) } });

                case "createProvisioningProfile.action":
                case "regenProvisioningProfile.action":
                    var profile = action == "createProvisioningProfile.action" ? new PortalProfile() : team.Profiles.FirstOrDefault(p => p.Id == form["provisioningProfileId"]);
                    string[] deviceIds = PortalStandIn.ParseList(form, "deviceIds");
                    string[] certificateIds = PortalStandIn.ParseList(form, "certificateIds");
                    // Only "limited" (development) profiles are made here, and every one is
                    // reported as "iOS Development" for platform ios. The real portal also makes
                    // distribution profiles and serves other platforms.
                    if (profile == null || !team.AppIds.Any(a => a.Id == form["appIdId"]) || string.IsNullOrEmpty(form["provisioningProfileName"])
                        || form["distributionType"] != "limited" || deviceIds.Length == 0 || !deviceIds.All(id => team.Devices.Any(d => d.Id == id))
                        || certificateIds.Length == 0 || !certificateIds.All(id => team.Certificates.Any(c => c.Id == id)))
                    {
                        return PortalStandIn.Error(35, "The provisioning profile names an unknown App ID, device or certificate, or none.");
                    }

                    profile.Name = form["provisioningProfileName"];
                    profile.AppIdId = form["appIdId"];
                    profile.DistributionMethod = form["distributionType"];
                    profile.DeviceIds = deviceIds.ToList();
                    profile.CertificateIds = certificateIds.ToList();
                    profile.Generate(team, this.Authority);
                    if (!team.Profiles.Contains(profile))
                    {
                        team.Profiles.Add(profile);
                    }

                    return PortalStandIn.Json(new Dictionary<string, object> { { "provisioningProfile", this.Profile(team, profile, true) } });

                default:
                    return PortalStandIn.Error(9999, $"Unknown action {action}.");
            }
        }

        private object Device((string Id, string Name, string Udid) device)
        {
            // Every device is reported as an active iPhone, whatever kind of device was registered
            // under that UDID.
            return new { deviceId = device.Id, name = device.Name, deviceNumber = device.Udid, devicePlatform = "ios", status = "c", deviceClass = "iphone", model = "iPhone" };
        }

        private object AppId((string Id, string Name, string Identifier) appId)
        {
            return new { appIdId = appId.Id, name = appId.Name, identifier = appId.Identifier, isWildCard = appId.Identifier == "*" };
        }

        private object CertificateRequest(PortalTeam team, (string Id, string Type, X509Certificate2 Certificate) issued)
        {
            var certificate = new { certificateId = issued.Id, name = issued.Certificate.GetNameInfo(X509NameType.SimpleName, false), serialNumber = issued.Certificate.SerialNumber, expirationDate = issued.Certificate.NotAfter.ToUniversalTime() };
            return new { certificateId = issued.Id, certificateTypeDisplayId = issued.Type, ownerId = team.TeamMemberId, serialNum = issued.Certificate.SerialNumber, certificate };
        }

        private object Profile(PortalTeam team, PortalProfile profile, bool withContent)
        {
            return new Dictionary<string, object>
            {
                { "provisioningProfileId", profile.Id },
                { "name", profile.Name },
                { "status", "Active" },
                { "type", "iOS Development" },
                { "distributionMethod", profile.DistributionMethod },
                { "proProPlatform", "ios" },
                { "version", profile.Version },
                { "dateExpire", profile.Expires },
                { "UUID", profile.Uuid },
                { "appIdId", profile.AppIdId },
                { "appId", this.AppId(team.AppIds.Single(a => a.Id == profile.AppIdId)) },
                { "deviceIds", profile.DeviceIds },
                { "certificateIds", profile.CertificateIds },
                { "filename", profile.FileName },
                { "encodedProfile", withContent ? Convert.ToBase64String(profile.Content) : null },
            };
        }

        private void WriteLoginPage(HttpListenerResponse response, string error)
        {
            string page =
                "<html><body>" + (error == null ? string.Empty : "<p class=\"error\">" + WebUtility.HtmlEncode(error) + "</p>") +
                "<form id=\"command\" name=\"form2\" method=\"post\" action=\"/IDMSWebAuth/authenticate\">" +
                "<input type=\"text\" id=\"accountname\" name=\"appleId\" value=\"\"/>" +
                "<input type=\"password\" id=\"accountpassword\" name=\"accountPassword\" value=\"\"/>" +
                "<input type=\"hidden\" name=\"appIdKey\" value=\"portal\"/>" +
                "<input type=\"submit\" value=\"Sign In\"/>" +
                "</form></body></html>";
            this.Write(response, "text/html", Encoding.UTF8.GetBytes(page));
        }

        private void WritePropertyList(HttpListenerResponse response, PortalTeam team)
        {
            var body = new Dictionary<string, object>
            {
                { "creationTimestamp", DateTime.UtcNow.ToString("o") },
                { "protocolVersion", "QH65B2" },
                { "requestUrl", "https://developerservices2.apple.com/services/QH65B2/listTeams.action" },
                { "responseId", Guid.NewGuid().ToString() },
                { "userLocale", "en_US" },
            };

            if (team == null)
            {
                body["resultCode"] = 1100;
                body["resultString"] = body["userString"] = "Your session has expired. Please log in.";
            }
            else
            {
                var person = new Dictionary<string, object>
                {
                    { "personId", 1000000L + (team.TeamMemberId.GetHashCode() & 0xFFFFF) },
                    { "firstName", team.FirstName },
                    { "lastName", team.LastName },
                    { "email", team.AccountName },
                    { "developerStatus", "active" },
                    { "teamMemberId", team.TeamMemberId },
                };

                var membership = new Dictionary<string, object>
                {
                    { "membershipId", team.TeamId + "M" },
                    { "membershipProductId", "ds1" },
                    { "name", "Apple Developer Program" },
                    { "status", "active" },
                    { "platform", "ios" },
                    { "inIosDeviceResetWindow", false },
                    { "inRenewalWindow", false },
                    { "dateStart", DateTime.UtcNow.Date.AddMonths(-1) },
                    { "dateExpire", DateTime.UtcNow.Date.AddMonths(11) },
                };

                body["resultCode"] = 0;
                body["teams"] = new List<object>
                {
                    new Dictionary<string, object>
                    {
                        { "status", "active" },
                        { "name", team.TeamName },
                        { "teamId", team.TeamId },
                        { "type", "Individual" },
                        { "extendedTeamAttributes", new Dictionary<string, object>() },
                        { "teamAgent", person },
                        { "memberships", new List<object> { membership } },
                        { "currentTeamMember", new Dictionary<string, object>(person) { { "roles", new List<object> { "TEAM_ADMIN" } } } },
                    },
                };
            }

            this.Write(response, "text/x-xml-plist", Encoding.UTF8.GetBytes(PropertyListWriter.Write(body)));
        }

        private void WriteJson(HttpListenerResponse response, object body)
        {
            this.Write(response, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        }

        private void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
