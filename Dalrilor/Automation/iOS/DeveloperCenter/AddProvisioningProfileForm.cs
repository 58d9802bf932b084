using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Creates a provisioning profile. The ID lists are sent as "[ a, b ]" strings.
    /// </summary>
    internal class AddProvisioningProfileForm : AppleHtmlForm<AddProvisioningProfileResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddProvisioningProfileForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AddProvisioningProfileForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("provisioningProfileName", string.Empty);
            this.AddInput("appIdId", string.Empty);
            this.AddInput("distributionType", string.Empty);
            this.AddInput("certificateIds", string.Empty);
            this.AddInput("deviceIds", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        public string ProvisioningProfileName
        {
            get { return this.GetInputControlByName("provisioningProfileName").Value; }
            set { this.GetInputControlByName("provisioningProfileName").Value = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the App ID.
        /// </summary>
        public string AppIdId
        {
            get { return this.GetInputControlByName("appIdId").Value; }
            set { this.GetInputControlByName("appIdId").Value = value; }
        }

        /// <summary>
        /// Gets or sets the distribution type, such as "limited".
        /// </summary>
        public string DistributionType
        {
            get { return this.GetInputControlByName("distributionType").Value; }
            set { this.GetInputControlByName("distributionType").Value = value; }
        }

        /// <summary>
        /// Gets or sets the IDs of the certificates.
        /// </summary>
        public string CertificateIds
        {
            get { return this.GetInputControlByName("certificateIds").Value; }
            set { this.GetInputControlByName("certificateIds").Value = value; }
        }

        /// <summary>
        /// Gets or sets the IDs of the devices.
        /// </summary>
        public string DeviceIds
        {
            get { return this.GetInputControlByName("deviceIds").Value; }
            set { this.GetInputControlByName("deviceIds").Value = value; }
        }
    }
}
