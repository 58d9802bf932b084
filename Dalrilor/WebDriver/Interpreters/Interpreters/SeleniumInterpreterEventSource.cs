/*
 * Writes Selenium session and command events through Microsoft.Extensions.Logging, giving each
 * event its own numbered EventId (1 to 5) so logs can be filtered by event. One shared Instance is
 * used, and its Logger is assigned after construction; until it is set, every method returns
 * without logging. Each method checks the Information level first, so no log call is made when
 * that level is off.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.WebDriver.Interpreters.Interpreters
{
    internal class SeleniumInterpreterEventSource
    {
        /// <summary>
        /// Gets the singleton instance of the <see cref="SeleniumInterpreterEventSource"/> class.
        /// </summary>
        public static SeleniumInterpreterEventSource Instance { get; private set; } = new SeleniumInterpreterEventSource();

        /// <summary>
        /// Gets or sets the logger that will log the events.
        /// </summary>
        public ILogger Logger { get; set; }

        public void ConnectingToSession()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    eventId: new EventId(1, nameof(ConnectingToSession)),
                    message: "Connecting to a Selenium session");
            }
        }

        public void ConnectedToSession(string sessionId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The {0} and {1} placeholders are filled by position from the arguments that
                // follow the message.
                this.Logger.LogInformation(
                    eventId: new EventId(2, nameof(ConnectedToSession)),
                    message: "Connected to Selenium session with id {0}",
                    sessionId);
            }
        }

        /// <summary>
        /// payload defaults to null, so a command with no body can be logged with its request
        /// alone; the null is still passed as the second template value.
        /// </summary>
        public void ExecutingCommand(string request, string payload = null)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    eventId: new EventId(3, nameof(ExecutingCommand)),
                    message: "Executing command {0} with payload {1}",
                    request,
                    payload);
            }
        }

        public void ExecutedCommand(string request, string response)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    eventId: new EventId(4, nameof(ExecutedCommand)),
                    message: "Executed command {0}. The server responded {1}.",
                    request,
                    response);
            }
        }

        /// <summary>
        /// Failures are written at the Information level like the other events, so they are gated
        /// by the same check.
        /// </summary>
        public void CommandFailed(string request, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    eventId: new EventId(5, nameof(CommandFailed)),
                    message: "Failed to execute command {0}. {1}.",
                    request,
                    errorMessage);
            }
        }

        private bool IsEnabled(LogLevel level) => this.Logger is not null && this.Logger.IsEnabled(level);
    }
}
