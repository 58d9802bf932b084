/*
 * Builds a url-encoded form that sends device numbers, device names and a register value, with the
 * reply typed as ValidateDevicesResponse. Each property reads or writes the single input of that
 * name.
 */
using NScrape;
using NScrape.Forms;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class ValidateDevicesForm : AppleHtmlForm<ValidateDevicesResponse>
    {
        public ValidateDevicesForm(IWebClient webClient, System.Uri url) : base(webClient, url)
        {
            // The three inputs must exist here, because each property looks its input up by name
            // and expects it to be present.
            this.AddInput("deviceNumbers", string.Empty);
            this.AddInput("deviceNames", string.Empty);
            this.AddInput("register", string.Empty);
            this.ContentType = "application/x-www-form-urlencoded";
        }

        public string DeviceNumbers
        {
            get => this.GetInputControlByName("deviceNumbers").Value;
            set => this.GetInputControlByName("deviceNumbers").Value = value;
        }

        public string DeviceNames
        {
            get => this.GetInputControlByName("deviceNames").Value;
            set => this.GetInputControlByName("deviceNames").Value = value;
        }

        public string Register
        {
            get => this.GetInputControlByName("register").Value;
            set => this.GetInputControlByName("register").Value = value;
        }
    }
}
