using Claunia.PropertyList;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.InstallationProxy
{
    /// <summary>
    /// A client of the installation proxy of an iOS device, which lists, installs, uninstalls and
    /// archives apps.
    /// </summary>
    public class InstallationProxyClient : IInstallationProxy, IDisposable
    {
        /// <summary>
        /// The name of the installation proxy service.
        /// </summary>
        public const string ServiceName = "com.apple.mobile.installation_proxy";

        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationProxyClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A connection to the installation proxy service.
        /// </param>
        public InstallationProxyClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Connects to the installation proxy of a device.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static async Task<InstallationProxyClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new InstallationProxyClient(stream);
        }

        /// <summary>
        /// Looks up installed apps by bundle identifier.
        /// </summary>
        /// <param name="bundleIdentifiers">The bundle identifiers to look up.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The installed apps among them, by bundle identifier.</returns>
        public async Task<Dictionary<string, InstalledApp>> GetInstalledApps(Collection<string> bundleIdentifiers, CancellationToken cancellationToken)
        {
            var options = new NSDictionary { { "ApplicationType", InstalledApplicationType.Any.ToString() } };

            if (bundleIdentifiers != null)
            {
                options.Add("BundleIDs", new NSArray(bundleIdentifiers.Select(i => (NSObject)new NSString(i)).ToArray()));
            }

            var request = new NSDictionary { { "Command", InstallationProxyCommand.Lookup.ToString() }, { "ClientOptions", options } };
            await this.stream.WritePropertyListAsync(request, false, cancellationToken).ConfigureAwait(false);
            NSDictionary reply = await this.ReadReply(cancellationToken).ConfigureAwait(false);

            var result = new Dictionary<string, InstalledApp>();
            if (reply.TryGetValue("LookupResult", out NSObject lookup) && lookup is NSDictionary apps)
            {
                foreach (var app in apps)
                {
                    result.Add(app.Key, new InstalledApp((NSDictionary)app.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the installed apps of a type.
        /// </summary>
        /// <param name="type">The type of the apps to list.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The installed apps.</returns>
        public async Task<Collection<InstalledApp>> Browse(InstalledApplicationType type, CancellationToken cancellationToken)
        {
            var request = new NSDictionary
            {
                { "Command", InstallationProxyCommand.Browse.ToString() },
                { "ClientOptions", new NSDictionary { { "ApplicationType", type.ToString() } } },
            };

            await this.stream.WritePropertyListAsync(request, false, cancellationToken).ConfigureAwait(false);

            var result = new Collection<InstalledApp>();
            while (true)
            {
                NSDictionary reply = await this.ReadReply(cancellationToken).ConfigureAwait(false);

                if (reply.TryGetValue("CurrentList", out NSObject list) && list is NSArray apps)
                {
                    foreach (NSDictionary app in apps)
                    {
                        result.Add(new InstalledApp(app));
                    }
                }

                if (IsComplete(reply))
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Installs a package that has been uploaded to the device.
        /// </summary>
        /// <param name="packagePath">The path of the package, relative to the media folder the AFC service serves.</param>
        /// <param name="packageType">The package type; <c>Developer</c> for an app folder, <see langword="null"/> for an IPA.</param>
        /// <param name="progress">Receives the percentage done.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which completes when the app has been installed.</returns>
        public Task Install(string packagePath, string packageType, IProgress<int> progress, CancellationToken cancellationToken)
        {
            var options = new NSDictionary();
            if (packageType != null)
            {
                options.Add("PackageType", packageType);
            }

            var request = new NSDictionary
            {
                { "Command", InstallationProxyCommand.Install.ToString() },
                { "PackagePath", packagePath ?? throw new ArgumentNullException(nameof(packagePath)) },
                { "ClientOptions", options },
            };

            return this.Run(request, progress, cancellationToken);
        }

        /// <summary>
        /// Uninstalls an app.
        /// </summary>
        /// <param name="bundleIdentifier">The bundle identifier of the app.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which completes when the app has been removed.</returns>
        public Task UninstallAsync(string bundleIdentifier, CancellationToken cancellationToken)
        {
            var request = new NSDictionary
            {
                { "Command", InstallationProxyCommand.Uninstall.ToString() },
                { "ApplicationIdentifier", bundleIdentifier ?? throw new ArgumentNullException(nameof(bundleIdentifier)) },
            };

            return this.Run(request, null, cancellationToken);
        }

        /// <summary>
        /// Archives an installed app into <c>ApplicationArchives/{bundleIdentifier}.zip</c>, which
        /// the AFC service can read.
        /// </summary>
        /// <param name="bundleIdentifier">The bundle identifier of the app.</param>
        /// <param name="progress">Receives the percentage done.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which completes when the archive has been written.</returns>
        public Task Archive(string bundleIdentifier, IProgress<int> progress, CancellationToken cancellationToken)
        {
            var request = new NSDictionary
            {
                { "Command", "Archive" },
                { "ApplicationIdentifier", bundleIdentifier ?? throw new ArgumentNullException(nameof(bundleIdentifier)) },
                { "ClientOptions", new NSDictionary { { "ArchiveType", "ApplicationOnly" } } },
            };

            return this.Run(request, progress, cancellationToken);
        }

        /// <summary>
        /// Removes the archive <see cref="Archive"/> wrote.
        /// </summary>
        /// <param name="bundleIdentifier">The bundle identifier of the app.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which completes when the archive has been removed.</returns>
        public Task RemoveArchive(string bundleIdentifier, CancellationToken cancellationToken)
        {
            var request = new NSDictionary
            {
                { "Command", "RemoveArchive" },
                { "ApplicationIdentifier", bundleIdentifier ?? throw new ArgumentNullException(nameof(bundleIdentifier)) },
            };

            return this.Run(request, null, cancellationToken);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
        }

        private static bool IsComplete(NSDictionary reply)
        {
            return Enum.TryParse(reply.GetString("Status"), out ResponseStatus status) && status == ResponseStatus.Complete;
        }

        private async Task Run(NSDictionary request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            await this.stream.WritePropertyListAsync(request, false, cancellationToken).ConfigureAwait(false);

            NSDictionary reply;
            do
            {
                reply = await this.ReadReply(cancellationToken).ConfigureAwait(false);

                if (progress != null && reply.TryGetValue("PercentComplete", out NSObject percent) && percent is NSNumber number)
                {
                    progress.Report(number.ToInt());
                }
            }
            while (!IsComplete(reply));

            progress?.Report(100);
        }

        private async Task<NSDictionary> ReadReply(CancellationToken cancellationToken)
        {
            NSDictionary reply = await this.stream.ReadDictionaryAsync(cancellationToken).ConfigureAwait(false);

            if (reply.ContainsKey("Error"))
            {
                throw new InvalidOperationException($"The installation proxy failed: {reply.GetString("Error")} {reply.GetString("ErrorDescription")}".TrimEnd());
            }

            return reply;
        }
    }
}
