/*
 * Exercises LicenseInformation: a license must cover every requested application-type flag and the
 * exact device type, an empty file list gives no license and no grace period, and license files
 * that cannot be loaded are reported one by one in LicenseErrors. Licenses come either from a
 * License object or from a list of file paths. The last test expects LicenseClient to refuse a
 * license request with a LicenseException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dalrilor.Common.Licensing;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Licensing
{
    public class LicenseInformationTests
    {
        [Fact]
        public void EveryRequestedApplicationTypeMustBeLicensed()
        {
            // A license for Native applications on all device types; its null second argument is
            // passed through as is.
            LicenseInformation native = new LicenseInformation(new License(Guid.NewGuid(), null, ApplicationType.Native, DeviceType.All));

            native.EnsureLicensed(ApplicationType.Native, DeviceType.All);
            // The request combines flags, so Native | WebApp is refused because WebApp is missing
            // even though Native is covered.
            Assert.Throws<LicenseException>(() => native.EnsureLicensed(ApplicationType.Native | ApplicationType.WebApp, DeviceType.All));
            Assert.Throws<LicenseException>(() => native.EnsureLicensed(ApplicationType.DevelopmentTools, DeviceType.All));
        }

        [Fact]
        public void ALicenseForOneKindOfDeviceDoesNotCoverAll()
        {
            // This license covers Mobile only.
            LicenseInformation mobile = new LicenseInformation(new License(Guid.NewGuid(), null, ApplicationType.Native, DeviceType.Mobile));

            mobile.EnsureLicensed(ApplicationType.Native, DeviceType.Mobile);
            // Asking for DeviceType.All asks for more than a Mobile license covers, so it is
            // refused.
            Assert.Throws<LicenseException>(() => mobile.EnsureLicensed(ApplicationType.Native, DeviceType.All));
        }

        [Fact]
        public void NoLicenseAndNoGracePeriodRefuses()
        {
            // An empty path list: there is no file to read, so there is no license and nothing to
            // report as an error.
            LicenseInformation none = new LicenseInformation(Array.Empty<string>());

            Assert.Null(none.Current);
            Assert.Empty(none.LicenseErrors);
            // The grace period is checked on a second LicenseInformation built from the null
            // Current license.
            Assert.False(new LicenseInformation(none.Current).InGracePeriod());
            Assert.Throws<LicenseException>(() => none.EnsureLicensed(ApplicationType.DalrilorAutomationIosDeveloperCenter, DeviceType.All));
        }

        [Fact]
        public void LicenseFilesThatFailValidationLandInLicenseErrors()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string signed = Path.Combine(dir, "signed.license");
            string garbage = Path.Combine(dir, "garbage.license");
            // The signed file has a well-formed base64 JSON payload, yet the test expects it to
            // fail validation like the garbage file.
            string body = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                "{\"licenseToken\":\"" + Guid.NewGuid() + "\",\"supportedApplicationTypes\":\"Native, WebApp, Device\",\"deviceType\":\"All\"}"));
            File.WriteAllText(signed, "{\"license\":\"" + body + "\",\"signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}");
            File.WriteAllText(garbage, "not a license");

            // Three paths: the signed file, a file that is not a license, and a path where no file
            // was written.
            LicenseInformation license = new LicenseInformation(new[] { signed, garbage, Path.Combine(dir, "missing.license") });

            Assert.Null(license.Current);
            // Three paths give only two errors, so a missing file is expected to be skipped, and
            // the errors keep the order of the input paths.
            Assert.Equal(2, license.LicenseErrors.Length);
            Assert.Contains(signed, license.LicenseErrors[0]);
            Assert.Contains(garbage, license.LicenseErrors[1]);
        }

        [Fact]
        public async Task ALicenseRequestIsRefused()
        {
            // The request carries the id computed for this machine.
            LicenseRequest request = new LicenseRequest() { MachineId = ComputerId.CalculateComputerId() };

            await Assert.ThrowsAsync<LicenseException>(() => new LicenseClient().GenerateLicense(request));
        }
    }
}
