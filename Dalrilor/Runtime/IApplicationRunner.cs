using System;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Runtime.UI;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Returns null rather than throwing when the app cannot be installed or run, so callers must
    /// check the result.
    /// </summary>
    public interface IApplicationRunner
    {
        /// <summary>
        /// RunApplication installs and runs an application based on a given set of <paramref name="settings"/>
        /// </summary>
        /// <param name="settings">
        /// Application run settings
        /// </param>
        /// <param name="cancellationToken">
        /// An optional CancellationToken to cancel the running of the application.
        /// </param>
        /// <param name="progress">
        /// Progress indication of setting up the application
        /// </param>
        /// <param name="targetDeviceOverride">
        /// Target device override. This setting is useful for running an app on a
        /// particular device. If not specified a device is taken from settings
        /// </param>
        /// <returns>
        /// A running application details object if the app could be successfully
        ///     installed and ran. Null otherwise.
        /// </returns>
        Task<RunApplicationDetails> RunApplication(MobileTestSettings settings, CancellationToken cancellationToken, IProgress<string> progress, TargetDevice targetDeviceOverride);
    }
}
