using System;
using System.IO;
using System.Linq;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Creates a development identity and a provisioning profile for the account's only team, and
    /// writes them into an in-memory package or a new package file.
    /// </summary>
    public class CreateDeveloperProfileModule
    {
        public void Run(CreateDeveloperProfileOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // As in UpdateDeveloperProfileModule, the client logs in before the manager (and its
            // license check) is built.
            DeveloperCenterClient client = new DeveloperCenterClient();
            client.Login(options.AccountName, options.AccountPassword);

            DeveloperProfilePackageManager manager = new DeveloperProfilePackageManager(client, new LicenseInformation(Array.Empty<string>()));

            TeamListPropertyList teams = client.GetTeams();

            if (teams.Teams.Count() != 1)
            {
                throw new InvalidOperationException("If you are member of more than one team, you must specificy for which team you want to create a developer package.");
            }

            string teamId = teams.Teams.Single().TeamId;

            // Devices are registered first, so the provisioning profile made below holds them.
            foreach (string device in options.Devices ?? Enumerable.Empty<string>())
            {
                client.AddDeviceIfMissing(device, device, teamId);
            }

            // A package set in options takes precedence; File is then not used.
            if (options.DeveloperProfile != null)
            {
                manager.Initialize(options.DeveloperProfile, teamId, options.Password, options.RevokeExistingCertificates);
                return;
            }

            // FileMode.Create truncates any existing file.
            using (FileStream stream = File.Open(options.File, FileMode.Create, FileAccess.ReadWrite))
            {
                manager.Create(stream, teamId, options.Password, options.RevokeExistingCertificates);
            }
        }
    }
}
