/*
 * Stores uploaded iOS developer disk images and their signatures in one folder per version under
 * the configured developer disk directory, and serves them back by version. The import action
 * takes a multipart form and requires exactly one image file and one signature file, checked by
 * their uploaded file names. It then applies size checks and takes the version from the "version"
 * form field or, when that is blank, reads it from the image itself. Both files are written to
 * DeveloperDiskDir/<version>/, the same layout the two download actions read from. Import errors
 * become 400 responses, and a missing file on download becomes 404.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalrilor.Common;
using Dalrilor.Common.IO;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// Provides access to the list of available developer disks.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [ServiceFilter(typeof(WebDriverResponseOnDemandActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionOnDemandFilter))]
    public class DeveloperDiskController : Controller
    {
        /// <summary>
        /// Only DeveloperDiskDir is read from the settings; it is the root folder for all three
        /// actions.
        /// </summary>
        private ISettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperDiskController"/> class.
        /// </summary>
        /// <param name="settings">The configuration settings.</param>
        public DeveloperDiskController(ISettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            this.settings = settings;
        }

        /// <summary>
        /// Imports a new developer disk.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>200 OK if the disk image was successfully uploaded.</returns>
        [Route("wd/hub/dalrilor/ios/developerDisk")]
        [DisableRequestSizeLimit]
        [HttpPost]
        public async Task<ActionResult> ImportDeveloperDisk(CancellationToken cancellationToken)
        {
            // The || short-circuits, so Request.Form is only read once the content type is known
            // to be multipart.
            if (!AppController.IsMultipartContentType(this.Request.ContentType) || this.Request.Form == null)
            {
                return this.StatusCode(StatusCodes.Status415UnsupportedMediaType);
            }

            try
            {
                // Files are matched by the uploaded file name, not the form field name.
                // SingleOrDefault throws when two files share a name, and the catch below turns
                // that into a 400.
                var developerDiskImageFile = Request.Form.Files.SingleOrDefault(f => f.FileName == "DeveloperDiskImage.dmg");
                var developerDiskImageSignatureFile = Request.Form.Files.SingleOrDefault(f => f.FileName == "DeveloperDiskImage.dmg.signature");

                if (developerDiskImageFile == null)
                {
                    throw new InvalidOperationException($"You must specify exactly one DeveloperDiskImage.dmg file");
                }

                if (developerDiskImageSignatureFile == null)
                {
                    throw new InvalidOperationException($"You must specify exactly one DeveloperDiskImage.dmg.signature file");
                }

                // 4 * 1024 * 1024 = 4,194,304 bytes; any smaller image is rejected.
                if (developerDiskImageFile.Length < 4 * 1024 * 1024)
                {
                    throw new InvalidOperationException($"The developer disk image is less than 4 MB in size, and is likely corrupt");
                }

                // Signatures longer than 256 bytes are rejected.
                if (developerDiskImageSignatureFile.Length > 256)
                {
                    throw new InvalidOperationException($"The developer disk image signature is larger than 4096 bytes, and is likely corrupt.");
                }

                string version = null;

                // A missing or empty "version" field leaves version null, which selects
                // autodetection below. Version.TryParse needs at least major.minor, so "12.1" is
                // accepted while "12" is rejected.
                if (Request.Form.ContainsKey("version") && !string.IsNullOrEmpty(Request.Form["version"].SingleOrDefault()))
                {
                    version = Request.Form["version"].SingleOrDefault();

                    if (!Version.TryParse(version, out var developerDiskImageVersion))
                    {
                        throw new InvalidOperationException($"The version '{version}' is not a valid version number. Please specify a version number such as '10.0' or '12.1', or omit the version value to autodetect the version number.");
                    }
                }

                using (var developerDiskImage = new TempFile())
                {
                    // Autodetection needs the image contents, so the upload is copied into the
                    // temp file first and read back from the same stream.
                    if (version == null)
                    {
                        // Read the DeveloperDiskImage.dmg file to read the version of the image.
                        using (var stream = System.IO.File.Open(developerDiskImage.FileName, FileMode.Open, FileAccess.ReadWrite))
                        {
                            await developerDiskImageFile.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
                            // CopyToAsync leaves the stream at its end; rewinding lets the reader
                            // start at byte 0.
                            stream.Position = 0;

                            var versionInformation = Dalrilor.Devices.iOS.DeveloperDiskReader.GetVersionInformation(stream);

                            // ProductVersion is preferred and PlatformVersion is the fallback. If
                            // both are null, version stays null, TryParse returns false, and the
                            // request fails with 400.
                            version = versionInformation.ProductVersion?.ToString() ?? versionInformation.PlatformVersion;

                            if (!Version.TryParse(version, out var detectedVersion))
                            {
                                throw new InvalidOperationException($"The version '{version}' read from the developer disk image is not a valid version number. Please specify a version number such as '10.0' or '12.1'.");
                            }
                        }
                    }
                    else
                    {
                        using (var stream = System.IO.File.Open(developerDiskImage.FileName, FileMode.Open, FileAccess.ReadWrite))
                        {
                            await developerDiskImageFile.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
                        }
                    }

                    // For example, version "12.1" gives
                    // DeveloperDiskDir/12.1/DeveloperDiskImage.dmg, which is the path
                    // DownloadDeveloperDisk builds for the route value "12.1".
                    var developerDiskDir = Path.Combine(this.settings.DeveloperDiskDir, version);
                    var developerDiskImageFileLocation = Path.Combine(developerDiskDir, "DeveloperDiskImage.dmg");
                    var developerDiskImageSignatureFileLocation = Path.Combine(developerDiskDir, "DeveloperDiskImage.dmg.signature");

                    if (!Directory.Exists(developerDiskDir))
                    {
                        Directory.CreateDirectory(developerDiskDir);
                    }

                    // File.Copy without overwrite throws when an image for this version already
                    // exists; the catch then returns 400. The temp copy is removed when the using
                    // block ends.
                    System.IO.File.Copy(developerDiskImage.FileName, developerDiskImageFileLocation);

                    // The signature goes straight from the upload to its final location, with no
                    // temp file.
                    using (var stream = System.IO.File.Open(developerDiskImageSignatureFileLocation, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        await developerDiskImageSignatureFile.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the block, including the validation exceptions above, is
                // returned as a 400 with the exception object as the body.
                return this.BadRequest(ex);
            }

            return this.Ok();
        }

        /// <summary>
        /// Downloads a specific developer disk image.
        /// </summary>
        /// <param name="version">The version of the developer disk image.</param>
        /// <returns>The developer disk image.</returns>
        [Route("wd/hub/dalrilor/ios/developerDisk/{version}/disk")]
        [HttpGet]
        [HttpHead]
        public ActionResult DownloadDeveloperDisk(string version)
        {
            // The route value is used unchanged as the folder name, so it must match the version
            // string used at import, such as "12.1" rather than "12.1.0".
            var path = Path.Combine(this.settings.DeveloperDiskDir, version, "DeveloperDiskImage.dmg");

            if (!System.IO.File.Exists(path))
            {
                return this.NotFound();
            }

            // The same action also answers HEAD, so a client can check that a version exists
            // without downloading the image.
            return this.PhysicalFile(path, "application/octet-stream", "DeveloperDiskImage.dmg");
        }

        /// <summary>
        /// Downloads the signature of a specific developer disk image.
        /// </summary>
        /// <param name="version">The version of the developer disk image.</param>
        /// <returns>The developer disk image.</returns>
        [Route("wd/hub/dalrilor/ios/developerDisk/{version}/signature")]
        [HttpGet]
        [HttpHead]
        public ActionResult DownloadDeveloperDiskSignature(string version)
        {
            // Same lookup as DownloadDeveloperDisk, but for the signature file in the same version
            // folder.
            var path = Path.Combine(this.settings.DeveloperDiskDir, version, "DeveloperDiskImage.dmg.signature");

            if (!System.IO.File.Exists(path))
            {
                return this.NotFound();
            }

            return this.PhysicalFile(path, "application/octet-stream", "DeveloperDiskImage.dmg.signature");
        }
    }
}
