using NScrape;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Registers devices with a team, after ValidateDevicesForm checked them. The lists are sent as "[ a, b ]" strings, paired by position.
    /// </summary>
    internal class AddDevicesForm : AppleHtmlForm<DeveloperCenterJsonResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddDevicesForm"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AddDevicesForm(IWebClient webClient, Uri url)
            : base(webClient, url)
        {
            this.AddInput("deviceNumbers", string.Empty);
            this.AddInput("deviceNames", string.Empty);
            this.AddInput("deviceClasses", string.Empty);
            this.AddInput("register", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Gets or sets the unique device identifiers.
        /// </summary>
        public string DeviceNumbers
        {
            get { return this.GetInputControlByName("deviceNumbers").Value; }
            set { this.GetInputControlByName("deviceNumbers").Value = value; }
        }

        /// <summary>
        /// Gets or sets the names of the devices.
        /// </summary>
        public string DeviceNames
        {
            get { return this.GetInputControlByName("deviceNames").Value; }
            set { this.GetInputControlByName("deviceNames").Value = value; }
        }

        /// <summary>
        /// Gets or sets the device classes the validation returned.
        /// </summary>
        public string DeviceClasses
        {
            get { return this.GetInputControlByName("deviceClasses").Value; }
            set { this.GetInputControlByName("deviceClasses").Value = value; }
        }

        /// <summary>
        /// Gets or sets the register mode, such as "single".
        /// </summary>
        public string Register
        {
            get { return this.GetInputControlByName("register").Value; }
            set { this.GetInputControlByName("register").Value = value; }
        }
    }
}
