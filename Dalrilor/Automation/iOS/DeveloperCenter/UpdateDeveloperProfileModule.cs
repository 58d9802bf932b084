/*
 * Adds a device to a developer profile package named in the options, either a package that is
 * already open or one opened from a file with the package password. The protected Run logs in to
 * the Developer Center with the account credentials, then hands the package and device UDID to
 * DeveloperProfilePackageManager.AddDevice.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    public class UpdateDeveloperProfileModule
    {
        public void Run(UpdateDeveloperProfileOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // A package set on the options takes precedence, and File and Password are then
            // ignored.
            if (options.DeveloperProfile != null)
            {
                this.Run(options, options.DeveloperProfile);
                return;
            }

            // The file must already exist, because FileMode.Open does not create it; ReadWrite
            // access lets the package rewrite its profile entry.
            using (var stream = File.Open(options.File, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var package = new DeveloperProfilePackage(stream, options.Password, readOnly: false, ownsStream: true))
                {
                    this.Run(options, package);
                    return;
                }
            }
        }

        protected void Run(UpdateDeveloperProfileOptions options, IDeveloperProfilePackage package)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            DeveloperCenterClient client = new DeveloperCenterClient();
            client.Login(options.AccountName, options.AccountPassword);

            DeveloperProfilePackageManager manager = new DeveloperProfilePackageManager(client, new LicenseInformation(Array.Empty<string>()));
            manager.AddDevice(package, options.Device);
        }
    }
}
