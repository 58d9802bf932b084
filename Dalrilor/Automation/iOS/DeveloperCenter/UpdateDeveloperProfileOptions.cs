/*
 * Carries the inputs for UpdateDeveloperProfileModule: either DeveloperProfile, or File with
 * Password to open a package, plus the account credentials and the device to add.
 */
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    public class UpdateDeveloperProfileOptions
    {
        public string File
        {
            get;
            set;
        }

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
        /// Must not be null, or AddDevice throws an ArgumentNullException.
        /// </summary>
        public string Device
        {
            get;
            set;
        }

        public IDeveloperProfilePackage DeveloperProfile
        {
            get;
            set;
        }
    }
}
