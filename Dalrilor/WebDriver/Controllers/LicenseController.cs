/*
 * Installs a license for this server in one of two ways: a client uploads a license file, or a
 * license service generates one for this machine. Both ways overwrite the first configured license
 * path, then reload the injected LicenseInformation and copy its expiry and errors into the
 * injected Status. Failures are thrown rather than returned, and the exception filter on the class
 * handles them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Models;
using LicenseInformation = Dalrilor.Common.Licensing.LicenseInformation;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// ServiceFilter resolves both filters from dependency injection, so they must be registered
    /// there.
    /// </summary>
    [ServiceFilter(typeof(WebDriverResponseOnDemandActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionOnDemandFilter))]
    public class LicenseController
    {
        private readonly LicenseInformation licenseInformation;
        private readonly ISettings settings;
        private readonly Status status;

        public LicenseController(LicenseInformation licenseInformation, ISettings settings, Status status)
        {
            // LoadLicense calls into licenseInformation after every update, so it is required.
            if (licenseInformation == null)
            {
                throw new ArgumentNullException(nameof(licenseInformation));
            }

            this.licenseInformation = licenseInformation;
            this.settings = settings;
            this.status = status;
        }

        [HttpPost]
        [Route("wd/hub/dalrilor/license")]
        public void UpdateLicense(IFormFile[] files)
        {
            // A null upload, an empty one and one with two or more files all fail before anything
            // is written.
            if (files == null || files.Length != 1)
            {
                throw new InvalidOperationException("You must upload exactly one license file");
            }

            string licensePath = settings.GetLicensePaths().FirstOrDefault();

            // FileMode.Create truncates any existing license, so a failed copy leaves a partial
            // file at that path.
            using (FileStream fileStream = File.Open(licensePath, FileMode.Create))
            {
                files[0].CopyTo(fileStream);
            }

            // The using block has closed the stream by now, so the new file is complete before it
            // is read back.
            this.LoadLicense();
        }

        [HttpPost]
        [Route("wd/hub/dalrilor/license/request")]
        public async Task RequestLicense([FromBody] LicenseRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            LicenseClient client = new LicenseClient();
            // Any MachineId the caller sent is replaced with the id computed on this machine.
            request.MachineId = ComputerId.CalculateComputerId();
            string licenseStr = await client.GenerateLicense(request).ConfigureAwait(false);

            string licensePath = settings.GetLicensePaths().FirstOrDefault();

            using (FileStream licenseStream = File.Open(licensePath, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(licenseStream))
            {
                // Disposing the writer flushes the text before LoadLicense reads the file.
                await writer.WriteAsync(licenseStr).ConfigureAwait(false);
            }

            this.LoadLicense();
        }

        private void LoadLicense()
        {
            this.licenseInformation.Load();

            // If no license loaded, Current is null, so LicenseExpires becomes null instead of
            // throwing.
            this.status.LicenseExpires = this.licenseInformation.Current?.Expires;
            this.status.LicenseErrors = this.licenseInformation.LicenseErrors;
        }
    }
}
