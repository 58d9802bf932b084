/*
 * Writes WebDriver request and response traces to an ILogger at Information level, with event id 1
 * for requests and 2 for responses. Callers share the static Instance, whose Logger stays null
 * until something assigns it, and until then both methods log nothing.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.WebDriver
{
    internal class WebDriverEventSource : IWebDriverLogger
    {
        public ILogger Logger { get; set; }

        public static WebDriverEventSource Instance { get; private set; } = new WebDriverEventSource();

        public void Request(string method, string url, string payload)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(1, nameof(Request)), "Request:  {0} {1}: {2}", method, url, payload);
            }
        }

        public void Response(string method, string url, string response)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(2, nameof(Response)), "Response: {0} {1}: {2}", method, url, response);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // The null check lets callers log before a logger has been assigned.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
