/*
 * Base class for one DTX channel that shares a RemoteServerDispatcher with other channels and
 * handles traffic in both directions. An outgoing call goes through Invoke. Invoke stores a
 * TaskCompletionSource in pendingMethodCalls under the conversation index, sends through the
 * dispatcher, then awaits that source. Incoming messages enter through HandleMessage. It routes
 * results, errors and completions back to the matching pending entry and removes it. It routes
 * remote invoke requests to a handler registered under the message's selector. Derived classes
 * fill the handler table in RegisterHandlers, and a CloseChannel message completes the task
 * WaitForClosing returns.
 */
using Claunia.PropertyList;
using Microsoft;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.RemoteServer
{
    public abstract class RemoteServerChannel
    {
        /// <summary>
        /// Receives the conversation index so a handler can answer through SendResponse or
        /// SendAcknowledgement, and receives the request's auxiliary objects as its arguments.
        /// </summary>
        public delegate Task SelectorHandler(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken);

        private readonly RemoteServerDispatcher dispatcher;
        private readonly ILogger logger;
        private readonly uint channelId;
        /// <summary>
        /// Holds an entry only while a reply is awaited. Invoke adds the entry when expectsReply is
        /// true, and the result, error or completion handler removes it.
        /// </summary>
        private readonly Dictionary<uint, TaskCompletionSource<object?>> pendingMethodCalls = new Dictionary<uint, TaskCompletionSource<object?>>();
        /// <summary>
        /// Keyed by the exact selector string carried in an incoming request's Method.
        /// </summary>
        private readonly Dictionary<string, SelectorHandler> handlers = new Dictionary<string, SelectorHandler>();
        /// <summary>
        /// Completed once by a CloseChannel message from the remote side.
        /// </summary>
        private readonly TaskCompletionSource channelClosed = new TaskCompletionSource();

        public RemoteServerChannel(
           RemoteServerDispatcher dispatcher,
           uint channelId,
           ILogger logger)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.channelId = channelId;

            // The base constructor calls the derived override before the derived constructor body
            // runs. Overrides must not rely on fields that body sets.
            this.RegisterHandlers();
        }

        /// <summary>
        /// Leaves the dispatcher and logger unset and registers no handlers.
        /// </summary>
        protected RemoteServerChannel()
        {
        }

        public RemoteServerDispatcher Dispatcher => dispatcher;

        public uint ChannelCode => channelId;

        /// <summary>
        /// The order of keys being serialized in a NSKeyedArchive.
        /// </summary>
        public NSKeyedArchiveOrder KeyedArchiveOrder => dispatcher.KeyedArchiveOrder;

        /// <summary>
        /// Upper bound for each reply wait in Invoke. When it expires, WaitAsync throws a
        /// TimeoutException.
        /// </summary>
        public TimeSpan Timeout => TimeSpan.FromSeconds(100.0);

        public abstract void RegisterHandlers();

        public void HandleMessage(DtxMessage message)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));
            // Accepts messages on this channel's code or on its negation, where the two sum to
            // zero. For example, channel 5 accepts channel 5 and channel -5. Any other channel
            // throws ArgumentOutOfRangeException.
            Requires.Range(message.Channel == channelId || (message.Channel + channelId) == 0, nameof(message));

            switch (message.MessageType)
            {
                // All three result forms are unarchived the same way in HandleInvokeMethodResult.
                case DtxMessageType.InvokeMethodResult:
                case DtxMessageType.CompressedInvokeMethodResult:
                case DtxMessageType.BinaryInvokeMethodResult:
                    this.HandleInvokeMethodResult(message);
                    break;

                case DtxMessageType.Error:
                    this.HandleError(message);
                    break;

                case DtxMessageType.MethodCompleted:
                    this.HandleMethodCompleted(message);
                    break;

                case DtxMessageType.InvokeMethodRequest:
                    this.HandleInvokeMethodRequest(message);
                    break;

                case DtxMessageType.CloseChannel:
                    logger.LogInformation("The channel was closed by the remote end.");
                    this.channelClosed.SetResult();
                    break;

                // Unknown message types are only logged and otherwise ignored.
                default:
                    logger.LogWarning($"Got an unexpected message {message.MessageType}");
                    break;
            }
        }

        /// <summary>
        /// The token cancels only this wait; the channel's closed state is unaffected.
        /// </summary>
        public virtual Task WaitForClosing(CancellationToken cancellationToken) => this.channelClosed.Task.WaitAsync(cancellationToken);

        /// <summary>
        /// The InvokeAction overloads send without expecting a reply, so their task completes as
        /// soon as the dispatcher has sent the message.
        /// </summary>
        public Task InvokeAction(string name, CancellationToken cancellationToken) =>
            this.Invoke<object>(name, Array.Empty<object>(), false, cancellationToken);

        public Task<object> Invoke(string name, CancellationToken cancellationToken) =>
            this.Invoke<object>(name, Array.Empty<object>(), true, cancellationToken);

        public Task<T> Invoke<T>(string name, CancellationToken cancellationToken) =>
            this.Invoke<T>(name, Array.Empty<object>(), true, cancellationToken);

        public Task InvokeAction(string name, object[] args, CancellationToken cancellationToken) =>
            this.Invoke<object>(name, args, false, cancellationToken);

        public Task<object> Invoke(string name, object?[] args, CancellationToken cancellationToken) =>
            this.Invoke<object>(name, args, true, cancellationToken);

        public Task<T> Invoke<T>(string name, object?[] args, CancellationToken cancellationToken) =>
            this.Invoke<T>(name, args, true, cancellationToken);

        /// <summary>
        /// Lets a caller pick the conversation index instead of taking the next one from the
        /// dispatcher. Always targets this channel.
        /// </summary>
        public Task<T> Invoke<T>(string name, object?[] args, bool expectsReply, uint conversationIndex, CancellationToken cancellationToken) =>
            this.Invoke<T>(name, args, expectsReply, this.channelId, conversationIndex, cancellationToken);

        /// <summary>
        /// Core send path. The optional reply is registered first, the message is sent, and then
        /// the reply is awaited under Timeout.
        /// </summary>
        public async Task<T> Invoke<T>(string name, object?[] args, bool expectsReply, uint channelIndex, uint conversationIndex, CancellationToken cancellationToken)
        {
            TaskCompletionSource<object?>? tcs = null;

            if (expectsReply)
            {
                tcs = new TaskCompletionSource<object?>();
                // Registered before sending, so a reply handled while the send is still being
                // awaited finds its entry. Dictionary.Add throws if this conversation index is
                // already pending.
                this.pendingMethodCalls.Add(conversationIndex, tcs);
            }

            await this.dispatcher.InvokeMethod(channelIndex, conversationIndex, name, args, expectsReply, false, cancellationToken);

            if (tcs != null)
            {
                // Completes with the unarchived payload for a result, with null for
                // MethodCompleted, or rethrows the exception built by HandleError. The value is
                // then cast to T.
                return (T)(await tcs.Task.WaitAsync(this.Timeout, cancellationToken))!;
            }

            // Without an expected reply nothing is awaited, and the caller gets default(T).
            return default!;
        }

        public Task<T> Invoke<T>(string name, object?[] args, bool expectsReply, CancellationToken cancellationToken)
        {
            // Takes a fresh conversation index from the shared dispatcher, so every channel draws
            // from the same sequence.
            uint conversationIndex = this.dispatcher.GetNextConversationIndex();
            return this.Invoke<T>(name, args, expectsReply, conversationIndex, cancellationToken);
        }

        protected Task SendAcknowledgement(uint conversationIndex, CancellationToken cancellationToken)
        {
            return this.dispatcher.Acknowledge(this.channelId, conversationIndex, cancellationToken);
        }

        protected Task SendResponse(uint conversationIndex, NSObject result, CancellationToken cancellationToken)
        {
            return this.dispatcher.SendResponse(this.channelId, conversationIndex, result, cancellationToken);
        }

        protected void RegisterHandler(string selector, SelectorHandler handler)
        {
            // Dictionary.Add throws if the selector is already registered.
            this.handlers.Add(selector, handler);
        }

        private void HandleInvokeMethodResult(DtxMessage message)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));

            // A reply whose conversation has no pending entry is logged and dropped. This covers
            // calls sent without expectsReply.
            if (!this.pendingMethodCalls.ContainsKey(message.ConversationIndex))
            {
                this.logger.LogWarning($"Got a method result for an unexpected conversation: {message.ConversationIndex}");
                return;
            }

            // Unarchives the NSKeyedArchive payload before completing the waiter, then frees the
            // conversation index.
            this.pendingMethodCalls[message.ConversationIndex].SetResult(NSKeyedUnarchiver.Unarchive(message.PayloadObject));
            this.pendingMethodCalls.Remove(message.ConversationIndex);
        }

        private void HandleError(DtxMessage message)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));

            if (!this.pendingMethodCalls.ContainsKey(message.ConversationIndex))
            {
                this.logger.LogWarning($"Got a method result for an unexpected conversation: {message.ConversationIndex}");
                return;
            }

            TaskCompletionSource<object?> tcs = this.pendingMethodCalls[message.ConversationIndex];
            // Converts the error message into an exception, which the awaiting Invoke rethrows.
            var ex = message.ToException();
            tcs.SetException(ex);

            this.pendingMethodCalls.Remove(message.ConversationIndex);
        }

        private void HandleMethodCompleted(DtxMessage message)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));

            if (!this.pendingMethodCalls.ContainsKey(message.ConversationIndex))
            {
                this.logger.LogWarning($"Got a method result for an unexpected conversation: {message.ConversationIndex}");
                return;
            }

            // A completion carries no value, so the waiter receives null.
            this.pendingMethodCalls[message.ConversationIndex].SetResult(null);
            this.pendingMethodCalls.Remove(message.ConversationIndex);
        }

        private Task HandleInvokeMethodRequest(DtxMessage message, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));
            ArgumentNullException.ThrowIfNull(message.Method, nameof(message.Method));

            // Requests for unregistered selectors are logged and answered with nothing.
            if (!this.handlers.ContainsKey(message.Method))
            {
                this.logger.LogWarning("Got a method invoke request for an unknown handler " + message.Method);
                return Task.CompletedTask;
            }

            // Passes the request's auxiliary objects, not its payload, as the handler arguments,
            // and uses the default token.
            return this.handlers[message.Method](message.ConversationIndex, message.AuxiliaryObjects, cancellationToken);
        }
    }
}
