using System.Collections.Generic;
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Options of <see cref="CreateDeveloperProfileModule"/>. File is used only when DeveloperProfile
    /// is null. AccountName and AccountPassword are used to log in; Password protects the identity in
    /// the package.
    /// </summary>
    public class CreateDeveloperProfileOptions
    {
        /// <summary>
        /// Gets or sets the path of the developer profile package to write.
        /// </summary>
        public string File
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the password of the developer profile package.
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        public string AccountName
        {
            get;
            set;
        }

        public string AccountPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the account's existing development certificates
        /// are revoked on the portal, so that a new one can be issued.
        /// </summary>
        public bool RevokeExistingCertificates
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the package to initialize, in place of a new package file.
        /// </summary>
        public IDeveloperProfilePackage DeveloperProfile
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UDIDs of the devices to register with the team, so that the new
        /// provisioning profile holds them.
        /// </summary>
        public IEnumerable<string> Devices
        {
            get;
            set;
        }
    }
}
