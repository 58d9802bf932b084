/*
 * Routes the Developer Center client's login diagnostics to an optional ILogger held by a single
 * shared instance. Each method first checks that the logger exists and that its level is enabled,
 * so nothing is logged until Logger is assigned. The events use fixed ids from 1 to 4.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DeveloperCenterClientEventSource
    {
        /// <summary>
        /// The one shared instance used by DeveloperCenterClient. Its setter is private, so callers
        /// configure it only through Logger.
        /// </summary>
        public static DeveloperCenterClientEventSource Instance { get; private set; } = new DeveloperCenterClientEventSource();

        /// <summary>
        /// Can be assigned at any time. While it is null, every event is skipped.
        /// </summary>
        public ILogger Logger { get; set; }

        public void OpenOverviewFailed(string overviewUrl, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(1, nameof(OpenOverviewFailed)), "Failed to trigger a log in to the Apple Developer Center using the {0} URL. {1}", overviewUrl, message);
            }
        }

        public void OpenOverviewSucceeded(string overviewUrl, string responseUrl)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(2, nameof(OpenOverviewSucceeded)), "A request to open {0} succeeded. The user was redirected to {1}.", overviewUrl, responseUrl);
            }
        }

        public void SubmittingLoginRequest(string loginurl, string userName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The user name is written at Information level. The password is not logged.
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(SubmittingLoginRequest)), "Submitting a login request to {0} using the {1} user name.", loginurl, userName);
            }
        }

        public void ValidatingLoginUrl(string redirectUrl, string overviewUrl)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(4, nameof(ValidatingLoginUrl)), "The user has been directed to {0}. The overview URL is {1}.", redirectUrl, overviewUrl);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Null-safe, so an unset Logger disables every level.
            return (this.Logger != null) && this.Logger.IsEnabled(level);
        }
    }
}
