using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Registers one device with a team.
    /// </summary>
    internal class AddDeviceForm : AppleHtmlForm<DeveloperCenterJsonResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddDeviceForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AddDeviceForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("deviceNumber", string.Empty);
            this.AddInput("name", string.Empty);
            this.AddInput("teamId", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the unique device identifier.
        /// </summary>
        public string DeviceNumber
        {
            get { return this.GetInputControlByName("deviceNumber").Value; }
            set { this.GetInputControlByName("deviceNumber").Value = value; }
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string Name
        {
            get { return this.GetInputControlByName("name").Value; }
            set { this.GetInputControlByName("name").Value = value; }
        }

        /// <summary>
        /// Gets or sets the team id.
        /// </summary>
        public string TeamId
        {
            get { return this.GetInputControlByName("teamId").Value; }
            set { this.GetInputControlByName("teamId").Value = value; }
        }
    }
}
