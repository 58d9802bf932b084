using NScrape;
using NScrape.Forms;
using NScrape.Forms.Html;
using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Posts a provisioningProfileId as URL-encoded form data; the response is read as
    /// AddProvisioningProfileResponse.
    /// </summary>
    internal class GetProvisioningProfileForm : AppleHtmlForm<AddProvisioningProfileResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetProvisioningProfileForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public GetProvisioningProfileForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            // The input starts empty, so ProvisioningProfileId must be set before submitting.
            this.AddInput("provisioningProfileId", string.Empty);

            // These two inputs are removed so that they are not sent with this form.
            this.Controls.Remove(this.GetInputControlByName("struts.token.name"));
            this.Controls.Remove(this.GetInputControlByName("clientToken"));
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the provisioning profile id.
        /// </summary>
        public string ProvisioningProfileId
        {
            get { return this.GetInputControlByName("provisioningProfileId").Value; }
            set { this.GetInputControlByName("provisioningProfileId").Value = value; }
        }
    }
}
