using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalrilor.iOS.Apps;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// Provides access to the Apple Developer Profile of the current WebDriver instance, and allows the user to create new profiles, and configure
    /// provisioning on devices.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [ServiceFilter(typeof(WebDriverResponseOnDemandActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionOnDemandFilter))]
    public class DeveloperProfileController : Controller
    {
        private readonly IDeveloperProfilePackage developerProfile;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperProfileController"/> class.
        /// </summary>
        /// <param name="developerProfile">The developer profile which the <see cref="DeveloperProfileController"/> will provide access to.</param>
        public DeveloperProfileController(IDeveloperProfilePackage developerProfile)
        {
            if (developerProfile == null)
            {
                throw new ArgumentNullException(nameof(developerProfile));
            }

            this.developerProfile = developerProfile;
        }

        #region Get data

        /// <summary>
        /// Gets a list of all iOS certificates.
        /// </summary>
        /// <returns>The list of iOS certificates.</returns>
        [Route("wd/hub/dalrilor/ios/certificates")]
        [HttpGet]
        public ActionResult GetCertificates()
        {
            return this.GetDeveloperProfileData(
                p => this.Json(p.IdentitySummaries.ToArray()));
        }

        /// <summary>
        /// Downloads an iOS certificate.
        /// </summary>
        /// <param name="thumbprint">The thumbprint of the certificate to download.</param>
        /// <returns>The certificate.</returns>
        [Route("wd/hub/dalrilor/ios/certificate/{thumbprint}")]
        [HttpGet]
        public ActionResult GetCertificate(string thumbprint)
        {
            return this.GetDeveloperProfileData(
                p =>
                {
                    var certificateSummary = p.IdentitySummaries.SingleOrDefault(i => string.Equals(i.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));

                    if (certificateSummary == null)
                    {
                        return this.NotFound();
                    }

                    var fileName = certificateSummary.GenerateFileName(false);

                    return this.File(certificateSummary.RawData, "application/x-x509-user-cert", fileName);
                });
        }

        /// <summary>
        /// Gets a list of all iOS provisioningProfiles.
        /// </summary>
        /// <returns>The list of iOS provisioningProfiles.</returns>
        [Route("wd/hub/dalrilor/ios/provisioningProfiles")]
        [HttpGet]
        public ActionResult GetProvisioningProfiles()
        {
            return this.GetDeveloperProfileData(
                p => this.Json(p.AllProvisioningProfiles.Select(x => ((ProvisioningProfile)x).ToSummary()).ToArray()));
        }

        /// <summary>
        /// Downloads the provisioning profile with the specified UUID.
        /// </summary>
        /// <param name="uuid">The UUID of the provisioning profile to download.</param>
        /// <returns>The provisioning profile.</returns>
        [Route("wd/hub/dalrilor/ios/provisioningProfile/{uuid}")]
        [HttpGet]
        public ActionResult GetProvisioningProfile(string uuid)
        {
            if (!Guid.TryParse(uuid, out var uuidGuid))
            {
                return this.NotFound();
            }

            return this.GetDeveloperProfileData(
                p =>
                {
                    var provisioningProfile = p.AllProvisioningProfiles.SingleOrDefault(i => i.Uuid == uuidGuid);

                    if (provisioningProfile == null)
                    {
                        return this.NotFound();
                    }

                    return this.File(provisioningProfile.SignedProfileData, "application/octet-stream", provisioningProfile.GenerateFileName(false));
                });
        }
        #endregion

        #region Remove data

        /// <summary>
        /// Deletes the provisioning profile with the specified UUID from the developer profile.
        /// </summary>
        /// <param name="uuid">The UUID of the provisioning profile.</param>
        /// <returns>A result indication the status of the operation.</returns>
        [Route("wd/hub/dalrilor/ios/provisioningProfile/{uuid}")]
        [HttpDelete]
        public ActionResult DeleteProvisioningProfile(Guid uuid)
        {
            return this.GetDeveloperProfileData(
                p =>
                {
                    p.DeleteProvisioningProfile(uuid);
                    return this.Ok();
                }, false);
        }

        /// <summary>
        /// Deletes the certificate with the specified thumbprint from the developer profile.
        /// </summary>
        /// <param name="thumbprint">The thumbprint of the certificate.</param>
        /// <returns>A result indication the status of the operation.</returns>
        [Route("wd/hub/dalrilor/ios/certificate/{thumbprint}")]
        [HttpDelete]
        public ActionResult DeleteCertificate(string thumbprint)
        {
            return this.GetDeveloperProfileData(
                p =>
                {
                    p.DeleteCertificate(thumbprint);
                    return this.Ok();
                }, false);
        }
        #endregion

        #region Upload data

        /// <summary>
        /// Uploads a provisioning profile to add to the developer profile.
        /// </summary>
        /// <returns>The created provisioning profile.</returns>
        [Route("wd/hub/dalrilor/ios/provisioningProfile")]
        [HttpPost]
        public ActionResult AddProvisioningProfile()
        {
            if (!AppController.IsMultipartContentType(this.Request.ContentType) || this.Request.Form == null)
            {
                return this.StatusCode(StatusCodes.Status415UnsupportedMediaType);
            }

            try
            {
                return this.GetDeveloperProfileData(
                    p =>
                    {
                        var provisioningProfiles = new Collection<IProvisioningProfile>();

                        foreach (var file in this.Request.Form.Files)
                        {
                            using (var stream = file.OpenReadStream())
                            {
                                provisioningProfiles.Add(p.AddProvisioningProfile(stream));
                            }
                        }

                        return this.Ok(provisioningProfiles);
                    }, false);
            }
            catch (Exception ex)
            {
                return this.BadRequest(ex);
            }
        }

        /// <summary>
        /// Uploads a certificate to add to the developer profile.
        /// </summary>
        /// <returns>The created certificates.</returns>
        [Route("wd/hub/dalrilor/ios/certificate")]
        [HttpPost]
        public ActionResult AddCertificate()
        {
            if (!AppController.IsMultipartContentType(this.Request.ContentType) || this.Request.Form == null)
            {
                return this.StatusCode(StatusCodes.Status415UnsupportedMediaType);
            }

            try
            {
                return this.GetDeveloperProfileData(
                    p =>
                    {
                        var certificates = new Collection<CertificateSummary>();
                        var password = (string)this.Request.Form["password"];

                        foreach (var file in this.Request.Form.Files)
                        {
                            using (var stream = file.OpenReadStream())
                            using (var memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                var certificate = new X509Certificate2(memoryStream.ToArray(), password, X509KeyStorageFlags.Exportable);
                                certificates.Add(p.AddCertificate(certificate));
                            }
                        }

                        return this.Ok(certificates);
                    }, false);
            }
            catch (Exception ex)
            {
                return this.BadRequest(ex);
            }
        }

        /// <summary>
        /// Uploads a new developer profile (cert.p12).
        /// </summary>
        /// <returns>A result indication the status of the operation.</returns>
        [Route("wd/hub/dalrilor/ios/developerProfile")]
        [HttpPost]
        [RequestFormMultipartBodyLengthLimit(20 * 1024 * 1024, Order = 1)]
        public ActionResult ImportDeveloperProfile()
        {
            if (!AppController.IsMultipartContentType(this.Request.ContentType) || this.Request.Form == null)
            {
                return this.StatusCode(StatusCodes.Status415UnsupportedMediaType);
            }

            try
            {
                return this.GetDeveloperProfileData(
                    p =>
                    {
                        var password = (string)this.Request.Form["password"];
                        var provisioningProfiles = new Collection<IProvisioningProfile>();

                        foreach (var file in this.Request.Form.Files)
                        {
                            using (var stream = file.OpenReadStream())
                            using (var developerProfilePackage = new DeveloperProfilePackage(stream, password))
                            {
                                foreach (var identity in developerProfilePackage.Identities)
                                {
                                    p.AddCertificate(identity);
                                }

                                foreach (var provisioningProfile in developerProfilePackage.AllProvisioningProfiles)
                                {
                                    using (var memoryStream = new MemoryStream(provisioningProfile.SignedProfileData))
                                    {
                                        provisioningProfiles.Add(p.AddProvisioningProfile(memoryStream));
                                    }
                                }
                            }
                        }

                        return this.Ok(provisioningProfiles);
                    }, false);
            }
            catch (Exception ex)
            {
                return this.BadRequest(ex);
            }
        }
        #endregion

        #region resources

        /// <summary>
        /// Tries to get the developer profile and returns the output of the function passed in the <paramref name="data"/> parameter.
        /// </summary>
        /// <param name="data">A function wich generates the result.</param>
        /// <param name="readOnly">If <c>true</c>, indicates that the <paramref name="data"/> function only wants to read the developer profile.</param>
        /// <returns>The data returned from <paramref name="data"/>.</returns>
        private ActionResult GetDeveloperProfileData(Func<IDeveloperProfilePackage, ActionResult> data, bool readOnly = true)
        {
            if (this.developerProfile == null)
            {
                return this.NotFound();
            }

            try
            {
                return data(this.developerProfile);
            }
            catch
            {
                return this.Unauthorized();
            }
        }
        #endregion
    }
}
