namespace Dalrilor.WebDriver.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Dalrilor.Common;
    using Dalrilor.Common.IO;
    using Dalrilor.Common.Licensing;
    using Dalrilor.Common.Zip;
    using Dalrilor.iOS.Apps;
    using Dalrilor.iOS.CodeSigning;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.ApplicationStorage;
    using Dalrilor.WebDriver.Models;
    using Entitlements = Dalrilor.iOS.Apps.Entitlements;

    /// <summary>
    /// Provides methods that allow the installation of applications for testing.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [ServiceFilter(typeof(WebDriverResponseOnDemandActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionOnDemandFilter))]
    public class AppController : Controller
    {
        /// <summary>
        /// Each dependency is taken once at construction and shared by every action of this
        /// controller.
        /// </summary>
        private readonly Dalrilor.Runtime.ApplicationStorage.IApplicationStore applicationStore;
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly LicenseInformation license;
        private readonly IDeveloperProfilePackage developerProfilePackage;
        private readonly ISettings settings;
        private readonly IpaPackageFactory ipaPackageFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppController"/> class.
        /// </summary>
        /// <param name="store">
        /// The <see cref="ApplicationStore"/> containing the applications which can be installed.
        /// </param>
        /// <param name="deviceProviderFactory">
        /// The <see cref="IDeviceProviderFactory"/> from which test devices
        /// can be retrieved.
        /// </param>
        /// <param name="developerProfilePackage">
        /// Provides access to the <see cref="SigningIdentity"/> instances in the user's profile.
        /// </param>
        /// <param name="license">
        /// Contains the licensing information of this device cloud.
        /// </param>
        /// <param name="ipaPackageFactory">
        /// Opens IPA packages.
        /// </param>
        public AppController(IApplicationStore store, IDeviceProviderFactory deviceProviderFactory, IDeveloperProfilePackage developerProfilePackage, LicenseInformation license, IpaPackageFactory ipaPackageFactory, ISettings settings)
        {
            // Only store, deviceProviderFactory, developerProfilePackage and ipaPackageFactory are
            // checked for null; license and settings are stored as given.
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            if (developerProfilePackage == null)
            {
                throw new ArgumentNullException(nameof(developerProfilePackage));
            }

            this.applicationStore = store;
            this.deviceProviderFactory = deviceProviderFactory;
            this.license = license;
            this.developerProfilePackage = developerProfilePackage;
            this.settings = settings;
            this.ipaPackageFactory = ipaPackageFactory ?? throw new ArgumentNullException(nameof(ipaPackageFactory));
        }

        /// <summary>
        /// Checks for multipart content type.
        /// </summary>
        /// <param name="contentType">The request content type.</param>
        /// <returns>True, if the <paramref name="contentType"/> is a multipart content type.</returns>
        public static bool IsMultipartContentType(string contentType)
        {
            // Matches "multipart/" anywhere in the header, case-insensitively, so
            // "Multipart/Form-Data; boundary=x" passes; a null or empty header fails.
            return !string.IsNullOrEmpty(contentType) && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// In order to install an <see cref="App"/> onto an <see cref="IDevice"/>,
        /// it needs to be uploaded to the <see cref="ApplicationStore"/> first.
        /// This method returns a list of <see cref="App"/> objects that have already
        /// been uploaded to the <see cref="ApplicationStore"/>.
        /// </summary>
        /// <returns>
        /// A list of <see cref="App"/> objects that have already
        /// been uploaded to the <see cref="ApplicationStore"/>.
        /// </returns>
        [Route("wd/hub/dalrilor/app")]
        [HttpGet]
        public IEnumerable<App> GetApps()
        {
            return this.applicationStore.ListApps();
        }

        /// <summary>
        /// Deletes an app that has been uploaded to the <see cref="ApplicationStore"/>.
        /// </summary>
        /// <param name="operatingSystem">
        /// The operating system of the app that is being removed.
        /// </param>
        /// <param name="appId">
        /// The ID of the app that is being removed.
        /// </param>
        /// <param name="appVersion">
        /// The version of the app that is being removed.
        /// </param>
        /// <returns>
        /// 200 OK on success.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{appVersion}")]
        [HttpDelete]
        public async Task RemoveApp(MobileOperatingSystem operatingSystem, string appId, string appVersion)
        {
            await this.applicationStore.RemoveAppAsync(operatingSystem, appId, appVersion).ConfigureAwait(false);
        }

        /// <summary>
        /// <para>
        ///     **INTERNAL METHOD: Only for use by Dalrilor partners, not public consumption.**
        /// </para>
        /// <para>
        /// Uploads one or more apps to the <see cref="ApplicationStore"/>.
        /// </para>
        /// </summary>
        /// <returns>
        /// An <see cref="ActionResult"/> indiciating whether the operation
        /// succeeded or not.
        /// </returns>
        [Route("wd/hub/dalrilor/app")]
        [RequestFormMultipartBodyLengthLimit(int.MaxValue, Order = 1)]
        [DisableRequestSizeLimit]
        [HttpPost]
        public async Task<ActionResult> AddApps()
        {
            try
            {
                // The content type is checked before Form is read, so a request that is not
                // multipart gets 415 instead of a form parsing error.
                if (!IsMultipartContentType(this.Request.ContentType) || this.Request.Form == null)
                {
                    return this.StatusCode(StatusCodes.Status415UnsupportedMediaType);
                }

                // Delegates to the overload that takes the files, so both upload routes store the
                // files the same way.
                IEnumerable<App> apps = await this.AddApps(this.Request.Form.Files)
                    .ConfigureAwait(false);

                return this.Ok(apps);
            }
            catch (Exception e)
            {
                return this.BadRequest(e);
            }
        }

        /// <summary>
        /// Uploads one or more apps to the <see cref="ApplicationStore"/>.
        /// </summary>
        /// <param name="files">
        /// One or more files containing the applications. The supported formats
        /// are IPA (iOS apps), APK (Android apps) and APPX (Windows apps). Preferably,
        /// using an IPA file, as this provides the DLL with more information.
        /// </param>
        /// <returns>
        /// A list of <see cref="App"/> objects which have been added
        /// to the <see cref="ApplicationStore"/>.
        /// </returns>
        [Route("wd/hub/dalrilor/app/v2")]
        [HttpPost]
        public async Task<IEnumerable<App>> AddApps(IEnumerable<IFormFile> files)
        {
            if (files == null)
            {
                throw new ArgumentNullException(nameof(files));
            }

            Collection<App> apps = new Collection<App>();

            // Files are stored one at a time in request order; if one throws, earlier files stay
            // in the store and the rest are not processed.
            foreach (IFormFile file in files)
            {
                //Make sure the filename is not double quoted. This creates an issue while finding files in server.
                string fileName = file.FileName;
                // Removes every double quote, so a client-sent name such as "\"app.ipa\"" is
                // stored as app.ipa.
                fileName = fileName.Replace("\"", string.Empty);
                using (Stream fileStream = file.OpenReadStream())
                {
                    App app = await this.applicationStore.AddAsync(fileStream, fileName).ConfigureAwait(false);

                    // A null result from the store is left out of the response rather than failing
                    // the whole upload.
                    if (app != null)
                    {
                        apps.Add(app);
                    }
                }
            }

            return apps;
        }

        /// <summary>
        /// Imports an installed application from the specified device, storing it in
        /// the application store so it can be used for future sessions.
        /// </summary>
        /// <param name="importAppRequest">
        /// A <see cref="ImportAppRequest"/> describing the device and application
        /// that should be imported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="App"/> object describing the application that was imported.
        /// </returns>
        [Route("wd/hub/dalrilor/app/import")]
        [HttpPost]
        public async Task<App> ImportInstalledApplication([FromBody] ImportAppRequest importAppRequest, CancellationToken cancellationToken)
        {
            if (importAppRequest == null)
            {
                throw new ArgumentNullException(nameof(importAppRequest));
            }

            // The device is found by its unique ID alone, without a provider ID, unlike in
            // GetResignDetails.
            IDevice device = this.deviceProviderFactory.GetDeviceByUniqueId(importAppRequest.DeviceId);

            if (device == null)
            {
                throw new InvalidOperationException($"The device {importAppRequest.DeviceId} could not be found.");
            }

            IDeviceProvider deviceProvider = this.deviceProviderFactory.GetProvider(device, false);

            // The TempFile is disposed after the stream is closed, because the using blocks close
            // in reverse order.
            using (TempFile tempFile = new TempFile())
            {
                using (FileStream fileStream = new FileStream(tempFile.FileName, FileMode.Create))
                {
                    // The installed package is written into fileStream, and the same stream is
                    // then handed to the store.
                    IDeployedApp deployedApp = await deviceProvider.GetInstalledApplication(device, importAppRequest.AppId, fileStream, null, cancellationToken)
                        .ConfigureAwait(false);

                    // The stored file name is the app ID plus the extension the device reports,
                    // for example "com.example.app" and "ipa" give "com.example.app.ipa", so the
                    // store sees the package type.
                    App app = await this.applicationStore.AddAsync(fileStream, $"{importAppRequest.AppId}.{deployedApp.FileExtension}")
                        .ConfigureAwait(false);

                    return app;
                }
            }
        }

        /// <summary>
        /// Gets the icon of an application.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which to get the icon.
        /// </param>
        /// <param name="version">
        /// The version of the application.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> containing the application icon.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{version}/icon")]
        [HttpGet]
        public async Task<ActionResult> GetAppIcon(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId, version).ConfigureAwait(false);

            // A null app, or one with no icon, gives 404 in the shared helper.
            return GetAppIcon(app);
        }

        /// <summary>
        /// Gets the file of an application.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which to get the file.
        /// </param>
        /// <param name="version">
        /// The version of the application.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> containing the application.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{version}/file")]
        [HttpGet]
        public async Task<ActionResult> GetAppFile(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId, version).ConfigureAwait(false);

            if (app == null)
            {
                return this.NotFound();
            }

            // The opened file stream goes to the FileResult, which disposes it after the response
            // is written.
            return this.File(System.IO.File.OpenRead(app.AppPath), "application/octet-stream", Path.GetFileName(app.AppPath));
        }

        /// <summary>
        /// Gets an application icon. If there are multiple versions of the same application,
        /// one is returned randomly.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which to get the icon.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> containing the application icon.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/icon")]
        [HttpGet]
        public async Task<ActionResult> GetAppIcon(MobileOperatingSystem operatingSystem, string appId)
        {
            // Without a version the store chooses which version's icon is returned.
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId).ConfigureAwait(false);

            return GetAppIcon(app);
        }

        /// <summary>
        /// Gets the capabilities contained in the code signing entitlements of an app.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which get the signed code signing entitlements.
        /// </param>
        /// <param name="version">
        /// The version of the application for which get the signed code signing entitlements.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> containing the signed code signing entitlements.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{version}/entitlements")]
        [HttpGet]
        public async Task<ActionResult> GetEmbeddedEntitlements(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId, version).ConfigureAwait(false);

            // Entitlements, requirements and provisioning profiles are read only from IPA
            // packages, so any app that is not iOS gives 404.
            if (app == null || app.SupportedConfigurations.OperatingSystem != MobileOperatingSystem.IOS)
            {
                return this.NotFound();
            }

            // The package stays open until the result is built; the entitlement bytes are read
            // inside the using block.
            using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(app.AppPath, true))
            {
                // The raw entitlements are returned only when the request content type is exactly
                // "application/xml"; any other value, including one with a charset, gets the
                // parsed summary.
                if (this.Request.ContentType == "application/xml")
                {
                    var rawEntitlements = package.GetEntitlements(this.license);

                    return this.File(rawEntitlements, "application/xml");
                }
                else
                {
                    var rawEntitlements = package.GetEntitlements(this.license);
                    // The raw bytes are parsed again into Entitlements so a structured summary can
                    // be returned as JSON.
                    using (Stream memoryStream = new MemoryStream(rawEntitlements))
                    {
                        var entitlements = new Entitlements(memoryStream, true);
                        var summary = entitlements.ToSummary();
                        return this.Ok(summary);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the code signing requirements embedded in an app.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which get the code signing requirements.
        /// </param>
        /// <param name="version">
        /// The version of the application for which get the code signing requirements.
        /// </param>
        /// <returns>
        /// An <see cref="ContentResult"/> containing the code signing requirements.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{version}/requirements")]
        [HttpGet]
        public async Task<ActionResult> GetEmbeddedRequirements(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId, version).ConfigureAwait(false);

            if (app == null || app.SupportedConfigurations.OperatingSystem != MobileOperatingSystem.IOS)
            {
                return this.NotFound();
            }

            using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(app.AppPath, true))
            {
                // The requirements are returned as plain text while the package is still open.
                return this.Content(package.GetRequirements(this.license), "text/plain; charset=utf-8");
            }
        }

        /// <summary>
        /// Gets the contents of the signed provisioning profile embedded in an app.
        /// </summary>
        /// <param name="operatingSystem">The operating system of the application.</param>
        /// <param name="appId">
        /// The application ID for which get the signed provisioning profile.
        /// </param>
        /// <param name="version">
        /// The version of the application for which get the signed provisioning profile.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> containing the contents of the signed provisioning profile.
        /// </returns>
        [Route("wd/hub/dalrilor/app/{operatingSystem}/{appId}/{version}/provisioningProfile")]
        [HttpGet]
        public async Task<ActionResult> GetEmbeddedProvisioningProfile(MobileOperatingSystem operatingSystem, string appId, string version)
        {
            App app = await this.applicationStore.GetAppAsync(operatingSystem, appId, version).ConfigureAwait(false);

            if (app == null || app.SupportedConfigurations.OperatingSystem != MobileOperatingSystem.IOS)
            {
                return this.NotFound();
            }

            using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(app.AppPath, true))
            {
                using (Stream provisioningProfileStream = package.OpenFile(SpecialFile.ProvisioningProfile, Dalrilor.Common.Zip.EntryOpenOptions.Read))
                {
                    // An IPA with no embedded provisioning profile gives 404, not an error.
                    if (provisioningProfileStream == null)
                    {
                        return this.NotFound();
                    }

                    SignedProvisioningProfile signedProvisioningProfile = new SignedProvisioningProfile(provisioningProfileStream);

                    // The format can come from the Content-Type header or the
                    // "response-content-type" query value, so a plain GET with no body can still
                    // ask for XML.
                    if (this.Request.ContentType == "application/xml" || this.Request.Query["response-content-type"] == "application/xml")
                    {
                        // Return the raw file
                        return this.File(signedProvisioningProfile.SignedData, "application/xml");
                    }
                    else if (this.Request.ContentType == "application/octet-stream" || this.Request.Query["response-content-type"] == "application/octet-stream")
                    {
                        return this.File(signedProvisioningProfile.Data, "application/octet-stream");
                    }
                    else
                    {
                        // Any other request gets a JSON summary of the parsed profile.
                        ProvisioningProfileSummary summary = signedProvisioningProfile.Profile.ToSummary();
                        return this.Ok(summary);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the code signing details for the device and app of a session request.
        /// </summary>
        /// <param name="request">The request for which to retrieve code signing details.</param>
        /// <returns>
        /// An <see cref="SigningContext"/> containing detailed information about the code signing
        /// identities that are available.
        /// </returns>
        [Route("wd/hub/dalrilor/resignDetails")]
        [HttpPost]
        public async Task<SigningContext> GetResignDetails([FromBody] CreateSessionRequest request)
        {
            // One of the two capability sets must be present; if both are, desiredCapabilities
            // wins.
            if (request == null || (request.DesiredCapabilities == null && request.RequiredCapabilities == null))
            {
                throw new InvalidOperationException("The request must include a desiredCapabilities or a requiredCapabilities element");
            }

            Capabilities capabilities = request.DesiredCapabilities == null ? request.RequiredCapabilities : request.DesiredCapabilities;

            string deviceId = capabilities.DeviceId;
            Guid? providerId = capabilities.ProviderId;
            string appId = capabilities.AppId;
            string appVersion = capabilities.AppVersion;
            Guid preferredProvisioningProfileId = capabilities.PreferredAppProvisioningProfileId;
            string preferredCertificateThumbprint = capabilities.PreferredAppCertificateThumbprint;

            IDevice device;

            // A missing provider ID or an empty GUID means the device is searched for by unique ID
            // across all providers.
            if (!providerId.HasValue || providerId == Guid.Empty)
            {
                device = this.deviceProviderFactory.GetDeviceByUniqueId(deviceId);
            }
            else
            {
                device = this.deviceProviderFactory.GetDevice(providerId.Value, deviceId);
            }

            if (device == null)
            {
                throw new InvalidOperationException(
                    $"There is no device with ID {deviceId} for device provider {providerId}. To get a list of devices and providers, issue a GET /wd/hub/dalrilor/device request.");
            }

            App app = null;

            // With no app ID, or one that is not found, signing options are worked out for the
            // device alone.
            if (!string.IsNullOrWhiteSpace(appId))
            {
                // The app is looked up for the device's operating system, so an app ID built for
                // another platform is not found.
                app = await this.applicationStore.GetAppAsync(device.Configuration.OperatingSystem, appId, appVersion)
                    .ConfigureAwait(false);
            }

            // With no package, GetTaskAllowRequired is set to true; with an app it is false, as
            // shown below.
            if (app == null)
            {
                var generator = new SigningSettingsGenerator(null, this.developerProfilePackage, device.UniqueId, true);
                generator.Context.GetTaskAllowRequired = true;
                generator.Context.PreferredProvisioningProfileId = preferredProvisioningProfileId;
                generator.Context.PreferredCertificateThumbprint = preferredCertificateThumbprint;
                // Preferences must be set on Context before DeterminePreferences and Select run,
                // because those steps read them.
                generator.DeterminePreferences();
                generator.Select();
                return generator.Context;
            }

            // The package has to stay open while the generator runs, so the context is returned
            // from inside the using block.
            using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(app.AppPath, true))
            {
                var generator = new SigningSettingsGenerator(package, this.developerProfilePackage, device.UniqueId, true);
                generator.Context.PreferredProvisioningProfileId = preferredProvisioningProfileId;
                generator.Context.PreferredCertificateThumbprint = preferredCertificateThumbprint;
                generator.Context.GetTaskAllowRequired = false;
                generator.DeterminePreferences();
                generator.Select();
                return generator.Context;
            }
        }

        private ActionResult GetAppIcon(App app)
        {
            if (app == null || app.AppIcon == null)
            {
                return this.NotFound();
            }

            // Any icon format not listed below is served as application/octet-stream.
            string contentType = "application/octet-stream";

            if (app.AppIcon.Format == ImageFormat.Jpeg)
            {
                contentType = "image/jpeg";
            }
            else if (app.AppIcon.Format == ImageFormat.Png)
            {
                contentType = "image/png";
            }
            else if (app.AppIcon.Format == ImageFormat.Gif)
            {
                contentType = "image/gif";
            }
            else if (app.AppIcon.Format == MobileImageFormat.WebP)
            {
                contentType = "image/webp";
            }

            return this.File(app.AppIcon.Data, contentType);
        }
    }
}
