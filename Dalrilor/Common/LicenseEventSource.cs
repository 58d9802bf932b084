/*
 * Writes license-file and revocation-list failures to a shared logger through one process-wide
 * instance, giving each kind of failure its own numbered event ID. Nothing is written until some
 * caller assigns Logger.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Common
{
    internal class LicenseEventSource
    {
        public static LicenseEventSource Instance { get; private set; } = new LicenseEventSource();

        public ILogger Logger { get; set; }

        public void ValidationError(string licenseType, string licenseFile, string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(
                    new EventId(1, nameof(ValidationError)),
                    "A license validation error occurred for a {0} license located at {1}: {2}",
                    licenseType, licenseFile, error);
            }
        }

        public void LicenseOpenError(string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(
                    new EventId(2, nameof(LicenseOpenError)),
                    "An error occurred while loading the license file. {0}",
                    error);
            }
        }

        public void RevocationListOpenError(string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(
                    new EventId(3, nameof(RevocationListOpenError)),
                    "Failed to open the license revocation list. {0}",
                    error);
            }
        }

        /// <summary>
        /// Returns false while Logger is null, so every method here does nothing until a logger is
        /// assigned; otherwise the logger's own level filter decides.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
