/*
 * Drives each route group of the WebDriver host over HTTP within a shared test collection. The
 * groups are license upload and status, app upload and per-app downloads, certificates,
 * provisioning and developer profiles, developer disk images, and front-end data and pages. Each
 * test starts its own WebDriverHost and reads JSON replies with JObject and JArray. Packages,
 * identities, profiles and disk images come from the helpers of the other test classes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalrilor.Common;
using Dalrilor.WebDriver.Tests.Apps;
using Dalrilor.WebDriver.Tests.iOS;
using Dalrilor.WebDriver.Tests.WebDriver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Controllers
{
    /// <summary>
    /// One test per route group, through the controllers as Startup wires them; the rules below
    /// the controllers are tested on their classes.
    /// </summary>
    [Collection(WebDriverHost.Collection)]
    public class RouteTests
    {
        /// <summary>
        /// UTF-8 bytes used for both text form fields and file bodies.
        /// </summary>
        private static byte[] Text(string value) => Encoding.UTF8.GetBytes(value);

        [Fact]
        public void License_StoresTheFileAtTheFirstLicensePathAndStatusReportsItsError_AndARequestIsRefused()
        {
            using (var host = new WebDriverHost())
            {
                // The multipart field is named files, and its contents are not a valid license.
                var post = host.Client.PostAsync("wd/hub/dalrilor/license", WebDriverHost.Form(("files", "my.license", Text("not a license")))).Result;

                Assert.Equal(HttpStatusCode.OK, post.StatusCode);
                string path = host.Settings.GetLicensePaths().First();
                Assert.Equal("not a license", File.ReadAllText(path));
                // Status reports exactly one license error, and its message names the path that
                // was written.
                var errors = JObject.Parse(host.Client.GetStringAsync("wd/hub/status").Result)["value"]["licenseErrors"];
                Assert.Contains(path, (string)Assert.Single(errors));

                // A strict license request is answered with a refusal message, and the stored file
                // stays as it was.
                var request = host.Client.PostAsync("wd/hub/dalrilor/license/request?strict", new StringContent("{}", Encoding.UTF8, "application/json")).Result;
                Assert.Contains("refused", (string)JObject.Parse(request.Content.ReadAsStringAsync().Result)["value"]["message"]);
                Assert.Equal("not a license", File.ReadAllText(path));
            }
        }

        [Fact]
        public void Apps_UploadListDownloadIconSignatureAndDelete()
        {
            using (var host = new WebDriverHost())
            using (var certificate = DeveloperProfilePackageTests.CreateIdentity("p12"))
            {
                var client = host.Client;
                byte[] apk = TestPackages.Apk();
                byte[] profile = DeveloperProfilePackageTests.CreateSignedProfile(certificate);
                // The IPA is copied into a writable stream and opened in update mode with the
                // stream left open, so embedded.mobileprovision can be added before upload.
                var ipa = new MemoryStream();
                ipa.Write(TestPackages.Ipa());
                using (var zip = new ZipArchive(ipa, ZipArchiveMode.Update, true))
                using (var entry = zip.CreateEntry("Payload/Store.app/embedded.mobileprovision").Open())
                {
                    entry.Write(profile);
                }

                // Both packages go up in one multipart request under the same field name.
                var upload = client.PostAsync("wd/hub/dalrilor/app", WebDriverHost.Form(("file", "Store.ipa", ipa.ToArray()), ("file", "Droid.apk", apk))).Result;
                Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
                var apps = JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/app").Result);
                // The listing is compared as sorted id/version pairs, so the check does not depend
                // on listing order.
                Assert.Equal(new[] { "com.example.droid/7", "com.example.store/42" }, apps.Select(a => $"{a["appId"]}/{a["version"]}").OrderBy(s => s));

                // A route without a version serves the app's icon, here from its only version.
                // With a version, the route names that exact one.
                Assert.Equal(TestPackages.Icon, client.GetByteArrayAsync("wd/hub/dalrilor/app/Android/com.example.droid/icon").Result);
                Assert.Equal(TestPackages.Icon, client.GetByteArrayAsync("wd/hub/dalrilor/app/iOS/com.example.store/42/icon").Result);
                Assert.Equal(apk, client.GetByteArrayAsync("wd/hub/dalrilor/app/Android/com.example.droid/7/file").Result);
                // Entitlements come back as JSON carrying the application identifier from the
                // executable's signature. Requirements come back as text.
                Assert.Equal("TEAM123.com.example.store", (string)JObject.Parse(client.GetStringAsync("wd/hub/dalrilor/app/iOS/com.example.store/42/entitlements").Result)["applicationIdentifier"]);
                Assert.StartsWith("designated => identifier \"com.example.store\"", client.GetStringAsync("wd/hub/dalrilor/app/iOS/com.example.store/42/requirements").Result);
                // The query parameter asks for the profile as raw bytes, which must equal the
                // embedded profile.
                Assert.Equal(profile, client.GetByteArrayAsync("wd/hub/dalrilor/app/iOS/com.example.store/42/provisioningProfile?response-content-type=application/octet-stream").Result);
                // An APK has no entitlements, so that route answers 404.
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("wd/hub/dalrilor/app/Android/com.example.droid/7/entitlements").Result.StatusCode);

                // Deleting the IPA by OS, id and version leaves only the APK in the listing.
                Assert.Equal(HttpStatusCode.OK, client.DeleteAsync("wd/hub/dalrilor/app/iOS/com.example.store/42").Result.StatusCode);
                Assert.Equal("com.example.droid", (string)Assert.Single(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/app").Result))["appId"]);

                // A body that is not a multipart form gets 415. A form whose file is neither kind
                // gets 400 with the serialized exception, whose ClassName names
                // NotSupportedException.
                Assert.Equal(HttpStatusCode.UnsupportedMediaType, client.PostAsync("wd/hub/dalrilor/app", new ByteArrayContent(apk)).Result.StatusCode);
                var neither = client.PostAsync("wd/hub/dalrilor/app", WebDriverHost.Form(("file", "archive.zip", apk))).Result;
                Assert.Equal(HttpStatusCode.BadRequest, neither.StatusCode);
                Assert.Equal("System.NotSupportedException", (string)JObject.Parse(neither.Content.ReadAsStringAsync().Result)["ClassName"]);
            }
        }

        [Fact]
        public void DeveloperProfile_CertificateAndProfileUploadListReadBackDeleteAndImport_AndAWrongPasswordIsUnauthorized()
        {
            using (var host = new WebDriverHost())
            using (var certificate = DeveloperProfilePackageTests.CreateIdentity("p12"))
            {
                var client = host.Client;
                byte[] p12 = certificate.Export(X509ContentType.Pkcs12, "p12");
                byte[] profile = DeveloperProfilePackageTests.CreateSignedProfile(certificate);
                string uuid = DeveloperProfilePackageTests.Uuid.ToString();

                // The certificate route checks the PKCS#12 password: a wrong one gives 401, and
                // the export password p12 succeeds.
                Assert.Equal(HttpStatusCode.Unauthorized, client.PostAsync("wd/hub/dalrilor/ios/certificate", WebDriverHost.Form(("file", "dev.p12", p12), ("password", null, Text("wrong")))).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, client.PostAsync("wd/hub/dalrilor/ios/certificate", WebDriverHost.Form(("file", "dev.p12", p12), ("password", null, Text("p12")))).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, client.PostAsync("wd/hub/dalrilor/ios/provisioningProfile", WebDriverHost.Form(("file", "dev.mobileprovision", profile))).Result.StatusCode);

                // Each list holds one item, keyed by thumbprint or UUID. The same keys fetch back
                // the raw certificate and profile bytes.
                Assert.Equal(certificate.Thumbprint, (string)Assert.Single(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/ios/certificates").Result))["thumbprint"]);
                Assert.Equal(uuid, (string)Assert.Single(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/ios/provisioningProfiles").Result))["uuid"]);
                Assert.Equal(certificate.RawData, client.GetByteArrayAsync("wd/hub/dalrilor/ios/certificate/" + certificate.Thumbprint).Result);
                Assert.Equal(profile, client.GetByteArrayAsync("wd/hub/dalrilor/ios/provisioningProfile/" + uuid).Result);

                Assert.Equal(HttpStatusCode.OK, client.DeleteAsync("wd/hub/dalrilor/ios/certificate/" + certificate.Thumbprint).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, client.DeleteAsync("wd/hub/dalrilor/ios/provisioningProfile/" + uuid).Result.StatusCode);
                Assert.Empty(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/ios/certificates").Result));
                Assert.Empty(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/ios/provisioningProfiles").Result));

                // A developer profile is a zip with identities under developer/identities and
                // profiles under developer/profiles. Importing it with the password returns the
                // imported profiles and restores the certificate.
                var exported = new MemoryStream();
                using (var zip = new ZipArchive(exported, ZipArchiveMode.Create, true))
                {
                    DeveloperProfilePackageTests.Write(zip, "developer/identities/dev.p12", p12);
                    DeveloperProfilePackageTests.Write(zip, "developer/profiles/dev.mobileprovision", profile);
                }

                var imported = client.PostAsync("wd/hub/dalrilor/ios/developerProfile", WebDriverHost.Form(("file", "dev.developerprofile", exported.ToArray()), ("password", null, Text("p12")))).Result;
                Assert.Equal(uuid, (string)Assert.Single(JArray.Parse(imported.Content.ReadAsStringAsync().Result))["uuid"]);
                Assert.Equal(certificate.Thumbprint, (string)Assert.Single(JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/ios/certificates").Result))["thumbprint"]);
            }
        }

        [Fact]
        public void DeveloperDisk_UploadsWithAndWithoutVersion_DownloadsAndShowsInStatus_AndATooSmallImageIsRefused()
        {
            using (var host = new WebDriverHost())
            {
                var client = host.Client;
                // Built from two chunks: 4 MiB of zeros, and a zlib-compressed property list whose
                // ProductVersion is 12.1.
                byte[] image = DeveloperDiskReaderTests.Image((0x00000001u, new byte[4 * 1024 * 1024]), (0x80000005u, DeveloperDiskReaderTests.Zlib(DeveloperDiskReaderTests.Plist("ProductVersion", "12.1"))));
                byte[] signature = Text("signature");
                // Posts the disk and its signature after any extra fields, such as an explicit
                // version.
                HttpResponseMessage Upload(byte[] disk, params (string, string, byte[])[] fields) => client.PostAsync("wd/hub/dalrilor/ios/developerDisk",
                    WebDriverHost.Form(fields.Append(("disk", "DeveloperDiskImage.dmg", disk)).Append(("signature", "DeveloperDiskImage.dmg.signature", signature)).ToArray())).Result;

                // Without a version field, the upload is filed under the version read from the
                // image, 12.1.
                Assert.Equal(HttpStatusCode.OK, Upload(image).StatusCode);
                // With a version field, the same image is filed under 11.4 instead, so both
                // versions end up installed.
                Assert.Equal(HttpStatusCode.OK, Upload(image, ("version", null, Text("11.4"))).StatusCode);

                Assert.Equal(image, client.GetByteArrayAsync("wd/hub/dalrilor/ios/developerDisk/12.1/disk").Result);
                Assert.Equal(signature, client.GetByteArrayAsync("wd/hub/dalrilor/ios/developerDisk/11.4/signature").Result);
                var disks = JObject.Parse(client.GetStringAsync("wd/hub/status").Result)["value"]["dependencies"]["installedDeveloperDisks"];
                Assert.Equal(new[] { "11.4", "12.1" }, disks.Values<string>().OrderBy(v => v));

                // A 1 KB image is rejected with 400 and a message saying it is under 4 MB.
                var small = Upload(new byte[1024]);
                Assert.Equal(HttpStatusCode.BadRequest, small.StatusCode);
                Assert.Contains("less than 4 MB", (string)JObject.Parse(small.Content.ReadAsStringAsync().Result)["Message"]);
            }
        }

        [Fact]
        public void Frontend_WidgetClassesCommandsWithTheUserFileAndHomePages()
        {
            using (var host = new WebDriverHost())
            {
                var client = host.Client;
                var classes = JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/widgetClass").Result);
                Assert.Contains(classes, c => (string)c["name"] == "android.view.View" && c["properties"].Any());

                // The user command file holds one click entry. The merged list has 5 commands, and
                // click carries the file's display name, Tap.
                File.WriteAllText(host.Settings.CommandTemplatesPath, "[ { \"id\": \"click\", \"displayName\": \"Tap\", \"label\": \"Tap\" } ]");
                var commands = JArray.Parse(client.GetStringAsync("wd/hub/dalrilor/commands").Result);
                Assert.Equal(5, commands.Count);
                Assert.Equal("Tap", (string)commands.Single(c => (string)c["id"] == "click")["displayName"]);

                // Each Home page is rendered, and its title starts with the page name.
                foreach (string page in new[] { "Apps", "Devices", "DeviceLog", "DeviceApplications", "DeviceNetworkStats", "DeviceStats", "EnergyLog", "Recorder", "Spy", "Sessions", "Settings", "ResignDetails", "Vnc" })
                {
                    Assert.Contains($"<title>{page}", client.GetStringAsync("Home/" + page).Result);
                }
            }
        }
    }
}
