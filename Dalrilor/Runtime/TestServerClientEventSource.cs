/*
 * Writes structured log entries about a test server's shutdown and ping exchanges through one
 * settable ILogger shared via Instance. Each public method checks the level through IsEnabled,
 * then logs with a fixed event id from 1 to 7 and a message template. While no logger is assigned,
 * every call does nothing.
 */
using Microsoft.Extensions.Logging;
using System.Linq;

namespace Dalrilor.Runtime
{
    internal class TestServerClientEventSource
    {
        /// <summary>
        /// Process-wide shared instance with a private setter, so only this class can replace it;
        /// callers set Logger on it before events are recorded.
        /// </summary>
        public static TestServerClientEventSource Instance { get; private set; } = new TestServerClientEventSource();

        /// <summary>
        /// Null by default, and while it is null IsEnabled returns false and nothing is logged;
        /// assigning it affects every later call made through Instance.
        /// </summary>
        public ILogger Logger { get; set; }

        public void KillingTestServer(string address)
        {
            // Checking the level first skips building the params argument array that
            // LogInformation needs when Information is disabled.
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(1, "KillingTestServer"), "Killing the test server at {0}.", address);
            }
        }

        public void TestServerResponse(string address, string responseText)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(2, "TestServerResponse"), "Got a response from the test server at {0}: {1}.", address, responseText);
            }
        }

        public void KillingTestServerCancelled(string address)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                // Logged at Warning, one step below the Error used by KillingTestServerFailed.
                this.Logger.LogWarning(new EventId(3, "KillingTestServerCancelled"), "Got a timeout when killing the test server at {0}.", address);
            }
        }

        public void KillingTestServerFailed(string address, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(4, "KillingTestServerFailed"), "Got a HTTP exception when killing the test server at {0}: {1}.", address, message);
            }
        }

        public void TestServerAlive(string address)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                // Debug level, so these repeated liveness messages appear only when debug output
                // is enabled for this logger.
                this.Logger.LogDebug(new EventId(5, "TestServerAlive"), "The test server at {0} is still responding.", address);
            }
        }

        public void TestServerKilled(string address)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(6, "TestServerKilled"), "The test server at {0} stopped responding.", address);
            }
        }

        public void TestServerPingResponse(string address, string content)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(7, "TestServerPingResponse"), "The test server at {0} responsed to the ping request: {1}", address, content);
            }
        }

        /// <summary>
        /// The null check comes first so the short-circuit never calls IsEnabled on a missing
        /// logger.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
