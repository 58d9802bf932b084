using NScrape;
using NScrape.Forms;
using NScrape.Forms.Html;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Posts teamId, certificateId and type. All three start empty and must be set before
    /// submitting.
    /// </summary>
    internal class RevokeCertificateForm : AppleHtmlForm<RevokeCertificateResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RevokeCertificateForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public RevokeCertificateForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("teamId", string.Empty);
            this.AddInput("certificateId", string.Empty);
            this.AddInput("type", string.Empty);
        }

        /// <summary>
        /// Gets or sets the team id.
        /// </summary>
        public string TeamId
        {
            get { return this.GetInputControlByName("teamId").Value; }
            set { this.GetInputControlByName("teamId").Value = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the certificate to revoke.
        /// </summary>
        public string CertificateId
        {
            get { return this.GetInputControlByName("certificateId").Value; }
            set { this.GetInputControlByName("certificateId").Value = value; }
        }

        /// <summary>
        /// Gets or sets the type of certificate to revoke.
        /// </summary>
        public string Type
        {
            get { return this.GetInputControlByName("type").Value; }
            set { this.GetInputControlByName("type").Value = value; }
        }
    }
}
