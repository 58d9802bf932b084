/*
 * Turns the Android debugger session's socket and command milestones into log entries with fixed
 * event IDs, one method per milestone. AndroidDebuggerSession calls the shared Instance. Nothing
 * is written until a caller assigns Logger, and each method asks IsEnabled for its level before
 * building the message, so a disabled level costs only that check.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Automation.WebKit
{
    internal class AndroidDebuggerSessionEventSource
    {
        /// <summary>
        /// Created once, when the type is first used. The private setter stops other code from
        /// replacing it, so every session logs through this one object and its single Logger.
        /// </summary>
        public static AndroidDebuggerSessionEventSource Instance { get; private set; } = new AndroidDebuggerSessionEventSource();

        /// <summary>
        /// Null by default, which silences every method below. Because Instance is shared, setting
        /// it affects all sessions at once.
        /// </summary>
        public ILogger Logger { get; set; }

        public void InitializingWebSocket(string url)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Event IDs run from 1 to 10 and each is unique, so log filters can match a
                // milestone by number as well as by name.
                this.Logger.LogInformation(new EventId(1, nameof(this.InitializingWebSocket)), "Initializing a WebSocket for the debugger tools at {0}", url);
            }
        }

        public void ReopeningWebSocket(string url)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(2, nameof(this.ReopeningWebSocket)), "Reopening a WebSocket for the debugger tools at {0}", url);
            }
        }

        public void OpenTimeout(string url)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(3, nameof(this.OpenTimeout)), "A timeout occurred while opening the WebSocket for the debugger tools at {0}", url);
            }
        }

        public void SendCommand(string url, long id, string method, string json)
        {
            // Debug level, because the message carries the full JSON payload of each command.
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(4, nameof(this.SendCommand)), "Sending the command {2} with id {1} and payload {3} to the debugger tools at {0}", url, id, method, json);
            }
        }

        public void SendCommandTimeout(string url, long id, string method)
        {
            // Logged just before the session throws a TimeoutException for a command that got no
            // response in time.
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(5, nameof(this.SendCommandTimeout)), "Sending the command {2} with id {1} to the debugger tools at {0} timeout out when waiting for a response", url, id, method);
            }
        }

        public void WebSocketClosed(string url)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.LogWarning(new EventId(6, nameof(this.WebSocketClosed)), "The WebSocket for the debugger tools at {0} was closed", url);
            }
        }

        public void WebSocketError(string url, string error)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(7, nameof(this.WebSocketError)), "The WebSocket for the debugger tools at {0} encountered an error {1}", url, error);
            }
        }

        public void BinaryDataReceived(string url)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(8, nameof(this.BinaryDataReceived)), "The WebSocket for the debugger tools at {0} sent binary data", url);
            }
        }

        public void TextDataReceived(string url, string message)
        {
            // Debug level, because every text frame passes through here, command responses
            // included.
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(9, nameof(this.TextDataReceived)), "The WebSocket for the debugger tools at {0} sent {1}", url, message);
            }
        }

        public void UnprocessedMessage(string url, string content)
        {
            // Warning level, for frames that are neither a command response nor an event.
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.LogWarning(new EventId(10, nameof(this.UnprocessedMessage)), "The WebSocket for the debugger tools at {0} sent {1} which could not be processed.", url, content);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // The null check comes first so that a missing Logger is never dereferenced. A
            // non-null Logger still filters by its own settings.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
