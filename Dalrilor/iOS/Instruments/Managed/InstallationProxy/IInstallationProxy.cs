using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.InstallationProxy
{
    /// <summary>
    /// Removes apps from an iOS device by bundle identifier. The installation proxy client does it
    /// over an open connection; the application installer opens one for each call.
    /// </summary>
    public interface IInstallationProxy
    {
        /// <summary>
        /// Uninstalls an app.
        /// </summary>
        /// <param name="bundleIdentifier">The bundle identifier of the app.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which completes when the app has been removed.</returns>
        Task UninstallAsync(string bundleIdentifier, CancellationToken cancellationToken);
    }
}
