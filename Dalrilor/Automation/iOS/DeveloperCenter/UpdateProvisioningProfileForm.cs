/*
 * Builds a url-encoded form that updates a provisioning profile, with the reply typed as
 * UpdateProvisioningProfileResponse. The constructor registers every field as an empty input. The
 * single-valued properties then read and write that input by name. Certificate and device ids are
 * multi-valued, so they are kept as repeated inputs sharing one name.
 */
using NScrape;
using NScrape.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class UpdateProvisioningProfileForm : AppleHtmlForm<UpdateProvisioningProfileResponse>
    {
        public UpdateProvisioningProfileForm(IWebClient webClient, Uri url) : base(webClient, url)
        {
            this.ContentType = "application/x-www-form-urlencoded";

            // Each single-valued property fetches its input with GetInputControlByName, so every
            // such name must be registered here first.
            this.AddInput("provisioningProfileName", string.Empty);
            this.AddInput("appIdId", string.Empty);
            this.AddInput("distributionType", string.Empty);
            this.AddInput("certificateIds", string.Empty);
            this.AddInput("deviceIds", string.Empty);
            this.AddInput("type", string.Empty);
            this.AddInput("provisioningProfileId", string.Empty);
            this.AddInput("subPlatform", string.Empty);
            this.AddInput("returnFullObjects", string.Empty);
        }

        public string Type
        {
            get => this.GetInputControlByName("type").Value;
            set => this.GetInputControlByName("type").Value = value;
        }

        public string ProvisioningProfileId
        {
            get => this.GetInputControlByName("provisioningProfileId").Value;
            set => this.GetInputControlByName("provisioningProfileId").Value = value;
        }

        public string SubPlatform
        {
            get => this.GetInputControlByName("subPlatform").Value;
            set => this.GetInputControlByName("subPlatform").Value = value;
        }

        /// <summary>
        /// Read this only after assigning it: the input starts as an empty string, which bool.Parse
        /// rejects.
        /// </summary>
        public bool ReturnFullObjects
        {
            get => bool.Parse(this.GetInputControlByName("returnFullObjects").Value);
            set => this.GetInputControlByName("returnFullObjects").Value = value ? "true" : "false";
        }

        public string ProvisioningProfileName
        {
            get => this.GetInputControlByName("provisioningProfileName").Value;
            set => this.GetInputControlByName("provisioningProfileName").Value = value;
        }

        public string AppIdId
        {
            get => this.GetInputControlByName("appIdId").Value;
            set => this.GetInputControlByName("appIdId").Value = value;
        }


        /// <summary>
        /// Write-only; the enum is stored as the string returned by GetSerializedString.
        /// </summary>
        public ProfileDistributionMethod DistributionType
        {
            set => this.GetInputControlByName("distributionType").Value = value.GetSerializedString();
        }

        /// <summary>
        /// The getter is a deferred LINQ query, so it reflects the inputs present when it is
        /// enumerated rather than when it was read.
        /// </summary>
        public IEnumerable<string> CertificateIds
        {
            get => this.InputControls.Where(c => string.Equals(c.Name, "certificateIds", StringComparison.OrdinalIgnoreCase)).Select(c => c.Value);

            // Removes every input with this name, matched case-insensitively, including the empty
            // one the constructor added, then adds one input per id; an empty sequence leaves no
            // certificateIds input at all.
            set
            {
                this.Controls.RemoveAll(c => string.Equals(c.Name, "certificateIds", StringComparison.OrdinalIgnoreCase));

                foreach (string deviceId in value)
                {
                    this.AddInput("certificateIds", deviceId);
                }
            }
        }

        /// <summary>
        /// Works the same way as CertificateIds: assigning ["a", "b"] replaces all deviceIds inputs
        /// with two inputs, one per id, in that order.
        /// </summary>
        public IEnumerable<string> DeviceIds
        {
            get => this.InputControls.Where(c => string.Equals(c.Name, "deviceIds", StringComparison.OrdinalIgnoreCase)).Select(c => c.Value);

            set
            {
                this.Controls.RemoveAll(c => string.Equals(c.Name, "deviceIds", StringComparison.OrdinalIgnoreCase));

                foreach (string deviceId in value)
                {
                    this.AddInput("deviceIds", deviceId);
                }
            }
        }
    }
}
