using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Submits a certificate signing request; the portal answers with the issued certificate.
    /// </summary>
    internal class AddCertificateForm : AppleHtmlForm<SubmitCertificateRequestResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddCertificateForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AddCertificateForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("csrContent", string.Empty);
            this.AddInput("type", string.Empty);
            this.AddInput("types", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the PEM text of the certificate signing request.
        /// </summary>
        public string CsrContent
        {
            get { return this.GetInputControlByName("csrContent").Value; }
            set { this.GetInputControlByName("csrContent").Value = value; }
        }

        /// <summary>
        /// Gets or sets the certificate type to issue.
        /// </summary>
        public string Type
        {
            get { return this.GetInputControlByName("type").Value; }
            set { this.GetInputControlByName("type").Value = value; }
        }

        /// <summary>
        /// Gets or sets the certificate types, the same value as Type.
        /// </summary>
        public string Types
        {
            get { return this.GetInputControlByName("types").Value; }
            set { this.GetInputControlByName("types").Value = value; }
        }
    }
}
