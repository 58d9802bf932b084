using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalrilor.Automation.Calabash.iOS;
using Dalrilor.Automation.iOS.DeveloperCenter;
using Dalrilor.Common;
using Dalrilor.Common.IO;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// Provides access to the Apple Developer Profile of the current WebDriver instance, and allows the user to create new profiles, and configure
    /// provisioning on devices.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [ServiceFilter(typeof(WebDriverResponseOnDemandActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionOnDemandFilter))]
    public class DeveloperCenterController : Controller
    {
        private readonly IDeveloperProfilePackage developerProfile;
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly LicenseInformation licenseInformation;
        private readonly ITestServerStore testServerStore;
        private readonly ISettings settings;
        private readonly WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Gets or sets the factory used to create the <see cref="CreateDeveloperProfileModule"/>.
        /// </summary>
        internal Func<CreateDeveloperProfileModule> CreateDeveloperProfileModule { get; set; } = () => new CreateDeveloperProfileModule();

        /// <summary>
        /// Gets or sets the factory used to create the <see cref="UpdateDeveloperProfileModule"/>.
        /// </summary>
        internal Func<UpdateDeveloperProfileModule> UpdateDeveloperProfileModule { get; set; } = () => new UpdateDeveloperProfileModule();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperCenterController"/> class.
        /// </summary>
        /// <param name="developerProfile">The developer profile of the current instance.</param>
        /// <param name="deviceProviderFactory">The factory which provides access to the connected devices.</param>
        /// <param name="testServerStore">The store which holds the test servers.</param>
        /// <param name="licenseInformation">The license information.</param>
        /// <param name="settings">The configuration settings.</param>
        /// <param name="widgetClassFactory">The widget class factory.</param>
        public DeveloperCenterController(
            IDeveloperProfilePackage developerProfile,
            IDeviceProviderFactory deviceProviderFactory,
            ITestServerStore testServerStore,
            LicenseInformation licenseInformation,
            ISettings settings,
            WidgetClassFactory widgetClassFactory)
        {
            if (developerProfile == null)
            {
                throw new ArgumentNullException(nameof(developerProfile));
            }

            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            if (licenseInformation == null)
            {
                throw new ArgumentNullException(nameof(licenseInformation));
            }

            if (testServerStore == null)
            {
                throw new ArgumentNullException(nameof(testServerStore));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            this.developerProfile = developerProfile;
            this.deviceProviderFactory = deviceProviderFactory;
            this.licenseInformation = licenseInformation;
            this.testServerStore = testServerStore;
            this.settings = settings;
            this.widgetClassFactory = widgetClassFactory;
        }

        /// <summary>
        /// Creates a new developer profile to test apps on iOS devices.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <returns>
        /// The newly created developer profile.
        /// </returns>
        [Route("wd/hub/dalrilor/developercenter/profile")]
        [HttpPut]
        public FileContentResult CreateDeveloperProfile([FromBody] CreateDeveloperProfileRequest request)
        {
            CreateDeveloperProfileRequest.EnsureValid(request, nameof(request));

            using (var developerProfileLocation = new TempFile())
            {
                var options = new CreateDeveloperProfileOptions()
                {
                    AccountName = request.AccountName,
                    AccountPassword = request.AccountPassword,
                    Password = request.Password,
                    File = developerProfileLocation.FileName,
                    RevokeExistingCertificates = true,
                };

                var module = this.CreateDeveloperProfileModule();
                module.Run(options);

                return this.File(System.IO.File.ReadAllBytes(developerProfileLocation.FileName), "application/octet-stream", "ios.developerprofile");
            }
        }

        #region Initialization

        /// <summary>
        /// Initializes a developer profile to test apps on iOS devices.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <returns>
        /// A result indicating the status of the operation.
        /// </returns>
        [Route("wd/hub/dalrilor/developercenter/initialize")]
        [HttpPost]
        public ActionResult InitializeDeveloperProfile([FromBody] InitializeDeveloperProfileRequest request)
        {
            InitializeDeveloperProfileRequest.EnsureValid(request, nameof(request));

            var devices = this.deviceProviderFactory.Devices
                .Where(d => d.Configuration.OperatingSystem == Primitives.MobileOperatingSystem.iOS)
                .Select(d => d.UniqueId)
                .ToArray();

            var options = new CreateDeveloperProfileOptions()
            {
                AccountName = request.AccountName,
                AccountPassword = request.AccountPassword,
                Password = ((ConfigSettings)this.settings).DeveloperProfilePassword,
                RevokeExistingCertificates = true,
                DeveloperProfile = this.developerProfile,
                Devices = devices,
            };

            var module = this.CreateDeveloperProfileModule();
            module.Run(options);

            return this.Ok();
        }

        /// <summary>
        /// Updates a developer profile to test apps on iOS devices.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <returns>
        /// A result indicating the status of the operation.
        /// </returns>
        [Route("wd/hub/dalrilor/developercenter/update")]
        [HttpPut]
        public ActionResult UpdateProfile([FromBody] UpdateDeveloperProfileRequest request)
        {
            UpdateDeveloperProfileRequest.EnsureValid(request, nameof(request));

            var options = new UpdateDeveloperProfileOptions()
            {
                AccountName = request.AccountName,
                AccountPassword = request.AccountPassword,
                Device = null,
                DeveloperProfile = this.developerProfile,
            };

            var module = this.UpdateDeveloperProfileModule();
            module.Run(options);

            return this.Ok();
        }

        #endregion Initialization

        #region Signing

        /// <summary>
        /// Signs an application.
        /// </summary>
        /// <param name="developerProfile">The developer profile (cert.p12).</param>
        /// <param name="developerProfilePassword">The password for the developer profile.</param>
        /// <param name="ipa">The ipa file.</param>
        /// <param name="dylib">A dylib which will be integrated into the application and loaded on startup.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The signed ipa.</returns>
        [Route("wd/hub/dalrilor/developercenter/sign")]
        [HttpPut]
        public async Task<FileContentResult> Sign(IFormFile developerProfile, string developerProfilePassword, IFormFile ipa, IFormFile dylib, CancellationToken cancellationToken)
        {
            if (developerProfilePassword == null)
            {
                throw new InvalidOperationException($"You must specific a password for the developer profile. To set the password for the developer profile, set the 'developerProfilePassword' form value.");
            }

            if (developerProfile == null)
            {
                throw new InvalidOperationException($"You must specify a developer profile. To specify a developer profile, set the 'developerProfile' form value.");
            }

            if (ipa == null)
            {
                throw new InvalidOperationException($"You must specify an application to sign. To specify an application to sign, set the 'ipa' form value.");
            }

            using (var developerProfileStream = developerProfile.OpenReadStream())
            {
                using (var application = ipa.OpenReadStream())
                {
                    using (var dylibStream = dylib?.OpenReadStream())
                    {
                        var applicationName = Path.GetFileName(ipa.FileName);
                        AutomatableApp result = null;

                        var developerProfilePackage = new DeveloperProfilePackage(developerProfileStream, developerProfilePassword);

                        var certificate = developerProfilePackage.DefaultDevelopmentIdentity;

                        if (certificate == null)
                        {
                            throw new InvalidOperationException("The developer profile must contain a single development identity");
                        }

                        var provisiongProfile = developerProfilePackage.GetProvisioningProfiles(certificate).SingleOrDefault();

                        if (provisiongProfile == null)
                        {
                            throw new InvalidOperationException("The developer profile must contain a single provisioning profile for the development identity");
                        }

                        var settings = new OrchestrationSettings()
                        {
                            Certificate = developerProfilePackage.DefaultDevelopmentIdentity,
                            ProvisioningProfile = provisiongProfile,
                            Dylib = dylibStream,
                            RootCertificate = Dalrilor.iOS.CodeSignSettings.DefaultRootCertificate,
                        };

                        using (var directory = new TempDirectory())
                        {
                            var path = Path.Combine(directory.FileName, applicationName);

                            using (var fileStream = System.IO.File.Open(path, FileMode.CreateNew, FileAccess.ReadWrite))
                            {
                                await application.CopyToAsync(fileStream).ConfigureAwait(false);
                            }

                            var orchestrator = new Orchestrator(this.licenseInformation, this.testServerStore, this.deviceProviderFactory, null, this.widgetClassFactory, null);
                            result = (AutomatableApp)await orchestrator.PrepareApp(path, settings, cancellationToken).ConfigureAwait(false);

                            return this.File(System.IO.File.ReadAllBytes(result.FileName), "application/octet-stream", applicationName);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
