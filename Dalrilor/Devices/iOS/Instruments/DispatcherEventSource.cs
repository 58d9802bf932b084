/*
 * Turns dispatcher activity into log entries through one process-wide Instance whose Logger can be
 * replaced at any time; it starts as NullLogger, so nothing is written until a caller assigns a
 * real logger. Every public method first asks IsEnabled for its own level and calls the logger
 * only if that level is on. Each event carries a fixed EventId number paired with the method's
 * name, so filters can pick out single events. The dispatcherId that begins every message ties
 * entries to one Dispatcher instance.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Writes diagnostic messages about an <see cref="IDispatcher"/> instance to an <see cref="ILogger"/>.
    /// </summary>
    public class DispatcherEventSource
    {
        /// <summary>
        /// Gets the current <see cref="DispatcherEventSource"/> for the application.
        /// </summary>
        public static DispatcherEventSource Instance { get; private set; } = new DispatcherEventSource();

        /// <summary>
        /// Gets or sets the current <see cref="ILogger"/> object that is used to write log messages.
        /// </summary>
        public ILogger Logger { get; set; } = NullLogger.Instance;

        /// <summary>
        /// Debug entry with EventId 1, written once from each Dispatcher constructor after the
        /// instance gets its number.
        /// </summary>
        public void CreatingDispatcher(int dispatcherId)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(1, nameof(CreatingDispatcher)), "Dispatcher {0}: Creating a new instance of the Dispatcher class.", dispatcherId);
            }
        }

        /// <summary>
        /// Rx entries carry the received message's ToString text; the dispatcher builds that string
        /// before this call, whatever the level.
        /// </summary>
        public void MessageReceived(int dispatcherId, string message)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(5, nameof(MessageReceived)), "Dispatcher {0}: Rx: {1}", dispatcherId, message);
            }
        }

        /// <summary>
        /// Error level, because an invoke request from the device reached the event handlers and
        /// none of them set Handled.
        /// </summary>
        public void InvokeMethodRequestNotHandled(int dispatcherId, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(6, nameof(InvokeMethodRequestNotHandled)), "Dispatcher {0}: A invoke method request was not handled: {1}", dispatcherId, message);
            }
        }

        /// <summary>
        /// Tx entries mirror Rx entries and are written before the bytes go to the stream, so a
        /// failed write still shows here.
        /// </summary>
        public void WritingMessage(int dispatcherId, string message)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(7, nameof(WritingMessage)), "Dispatcher {0}: Tx: {1}", dispatcherId, message);
            }
        }

        /// <summary>
        /// Information level, a step above the routine Rx and Tx traces, because a null read ends
        /// the method invoke request read with a null result.
        /// </summary>
        public void ReadEmptyMessage(int dispatcherId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(8, nameof(ReadEmptyMessage)), "Dispatcher {0}: Read an empty message.", dispatcherId);
            }
        }

        public void ReadMethodInvokeRequest(int dispatcherId, string methodName)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(new EventId(9, nameof(ReadMethodInvokeRequest)), "Dispatcher {0}: Read a method invoke request for method {1}", dispatcherId, methodName);
            }
        }

        /// <summary>
        /// Error level even though the dispatcher keeps the mismatched request for a later reader
        /// and goes on reading.
        /// </summary>
        public void InvalidMethodInvokeRequest(int dispatcherId, string name, string methodName)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(10, nameof(InvalidMethodInvokeRequest)), "Dispatcher {0}: Expected a invoke request for method {1} but got method {2} instead", dispatcherId, name, methodName);
            }
        }

        /// <summary>
        /// Warning with the whole request, its payload and auxiliary objects as XML property lists,
        /// which the caller joins into strings before this call.
        /// </summary>
        public void EmptyMethodInvokeRequest(int dispatcherId, string request, string payload, string auxiliaryObjects)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.LogWarning(
                    new EventId(11, nameof(EmptyMethodInvokeRequest)),
                    "Dispatcher {0}: Got an empty method invoke request. Request {1}, payload {2}, auxiliary objects {3}",
                    dispatcherId,
                    request,
                    payload,
                    auxiliaryObjects);
            }
        }

        /// <summary>
        /// Error entry written just before the dispatcher throws for a message that is not a method
        /// invoke request.
        /// </summary>
        public void NotAMethodInvokeRequest(int dispatcherId, DtxMessageType messageType)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(12, nameof(NotAMethodInvokeRequest)), "Dispatcher {0}: Expected a method invoke request but received a {1} instead", dispatcherId, messageType);
            }
        }

        public void ErrorReceived(int dispatcherId, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(13, nameof(ErrorReceived)), "Dispatcher {0}: Received an error: {1}", dispatcherId, message);
            }
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether the given log level is enabled.
        /// </summary>
        /// <param name="level">
        /// The <see cref="LogLevel"/> to test.
        /// </param>
        /// <returns>
        /// <c>true</c> if the log level is enabled; otherwise, <c>false</c>.
        /// </returns>
        private bool IsEnabled(LogLevel level)
        {
            // The null check means a Logger set to null turns every event off instead of throwing.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
