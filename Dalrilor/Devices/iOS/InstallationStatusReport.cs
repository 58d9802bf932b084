using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;
using System.Collections.Generic;
using System.Text;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Keeps track of the app installation progress.
    /// </summary>
    internal class InstallationStatusReport : PropertyList
    {
        /// <summary>
        /// Wraps one progress message from an app installation; each message is a separate
        /// instance.
        /// </summary>
        public InstallationStatusReport(string xml)
            : base(xml)
        {
        }

        public InstallationStatusReport(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is error. If <c>true</c>,
        /// the installation process has failed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is error; otherwise, <c>false</c>.
        /// </value>
        public bool IsError => this.Error != null;

        /// <summary>
        /// Gets a value indicating whether this instance is complete. If <c>true</c>,
        /// the installation process has succeeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplete => string.Equals(this.StatusMessage, "Complete");

        /// <summary>
        /// Gets the error. If the installation process has succeeded, this value
        /// <c>null</c>. You can check if the installation process has failed by
        /// checking whether <see cref="IsError"/> returns <c>true</c>.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string Error => this.GetString("Error");

        /// <summary>
        /// Gets any additional information about the error that might be available.
        /// </summary>
        /// <value>
        /// The detailed error code.
        /// </value>
        public int? ErrorDetail => this.GetNullableInt32("ErrorDetail");

        /// <summary>
        /// Gets a user-readable description of the error that occurred.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string ErrorDescription => this.GetString("ErrorDescription");
        
        /// <summary>
        /// Gets or sets the status message. This property can be one of the following values:
        /// "Preflight", "UsingCacheCRC", "VerifyingApplication", "Copying", "Complete", "CreatingStagingDirectory", "ExtractingPackage", "InspectingPackage", "TakingFilesystemSnapshot".
        /// </summary>
        /// <value>
        /// The status message.
        /// </value>
        public string StatusMessage
        {
            get => this.GetString("Status");
            set => this.SetString("Status", value);
        }

        /// <summary>
        /// Gets or sets a number between 0 and 100 indicating the progress of the current operation.
        /// </summary>
        /// <value>
        /// The percentage.
        /// </value>
        public short PercentComplete
        {
            // A missing PercentComplete reads as 0. Values above short range depend on
            // GetNullableInt16.
            get => this.GetNullableInt16("PercentComplete").GetValueOrDefault();
            set => this.SetInt16("PercentComplete", value);
        }

        /// <summary>
        /// Gets or sets the bundle identifier the installation status report is describing.
        /// </summary>
        /// <value>
        /// The bundle identifier.
        /// </value>
        public string BundleIdentifier
        {
            get => this.GetString("CFBundleIdentifier");
            set => this.SetString("CFBundleIdentifier", value);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Error wins over status: a report carrying both returns the error text.
            if (this.IsError)
            {
                if (this.ErrorDescription != null)
                {
                    if (this.ErrorDetail.HasValue)
                    {
                        // Example: "APIInternalError: Install failed (3892346913)". The detail is
                        // only shown when a description is also present.
                        return $"{this.Error}: {this.ErrorDescription} ({this.ErrorDetail})";
                    }
                }
                if (this.ErrorDescription != null)
                {
                    return this.Error + ": " + this.ErrorDescription;
                }

                return this.Error;
            }
            else
            {
                return this.StatusMessage;
            }
        }
    }
}
