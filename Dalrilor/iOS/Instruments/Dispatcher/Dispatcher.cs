using Kaponata.iOS;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Dispatcher
{
    /// <summary>
    /// Allows you to invoke Instrument methods and receive responses.
    /// </summary>
    public class Dispatcher : IDispatcher
    {
        /// <summary>
        /// Guards the shared counter so that dispatchers created on different threads never get the
        /// same ID; IDs start at 1 and only appear in log lines.
        /// </summary>
        private static readonly object GlobalDispatcherIdLock = new();
        private static int nextDispatcherId = 0;

        /// <summary>
        /// The ID of the current dispatcher.
        /// </summary>
        private readonly int dispatcherId;

        /// <summary>
        /// The logger that is used to log messages.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// The protocol that is wrapped by the dispatcher.
        /// </summary>
        private readonly DtxProtocol protocol;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream that is wrapped by the current instance.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the target device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The Xcode version of this computer.
        /// </param>
        /// <param name="loggerFactory">
        /// A logger factory used to create loggers that allow you to monitor internal communication.
        /// </param>
        public Dispatcher(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion, ILoggerFactory loggerFactory)
            : this(stream, stream, iosVersion, xcodeVersion, loggerFactory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="input">
        /// The stream that is used to read data received from the device.
        /// </param>
        /// <param name="output">
        /// The stream that is used to write data to the device.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the target device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The Xcode version of this computer.
        /// </param>
        /// <param name="loggerFactory">
        /// A logger factory used to create loggers that allow you to monitor internal communication.
        /// </param>
        public Dispatcher(Stream input, Stream output, AppleVersion iosVersion, AppleVersion xcodeVersion, ILoggerFactory loggerFactory)
            : this(new DtxProtocol(input, output, iosVersion, xcodeVersion, loggerFactory.CreateLogger<DtxProtocol>()), loggerFactory)
        {
        }

        /// <summary>
        /// If a method invoke request is received that we don't know how to process, it's added to this dictionary.
        /// </summary>
        private readonly Dictionary<uint, DtxMessage> unprocessedMessages = new Dictionary<uint, DtxMessage>();

        /// <summary>
        /// If set, messages are passed to the <see cref="MethodInvokeRequestReceived"/> event as soon
        /// as they arrive at the dispatcher.
        /// </summary>
        public bool UseEvents { get; set; } = true;

        /// <summary>
        /// Raised from ProcessMessage when an invoke request arrives while a response is awaited
        /// and UseEvents is set. Handlers run on the reading task and should set Handled.
        /// </summary>
        public event EventHandler<MethodInvokeRequestReceivedEventArgs>? MethodInvokeRequestReceived;

        /// <summary>
        /// Raised from ProcessMessage for result messages. ReadResponseMessage never routes results
        /// here, so it only fires for callers that use ProcessMessage directly.
        /// </summary>
        public event EventHandler<MethodResponseReceivedEventArgs>? MethodResponseReceived;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="protocol">
        /// The DTX protocol that's being wrapped.
        /// </param>
        /// <param name="loggerFactory">
        /// A logger factory used to create loggers that allow you to monitor internal communication.
        /// </param>
        public Dispatcher(DtxProtocol protocol, ILoggerFactory loggerFactory)
        {
            ArgumentNullException.ThrowIfNull(protocol);
            ArgumentNullException.ThrowIfNull(loggerFactory);

            // Increment and read happen under one lock, so the first dispatcher gets ID 1 and
            // every later one a distinct, larger ID.
            lock (GlobalDispatcherIdLock)
            {
                nextDispatcherId++;
                this.dispatcherId = nextDispatcherId;
            }

            this.LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.logger = loggerFactory.CreateLogger<Dispatcher>();

            this.logger.LogDebug($"Dispatcher {dispatcherId}: Creating a new instance of the Dispatcher class.");

            this.protocol = protocol;
            // Conversations start at 1, so the first Invoke is sent with conversation index 1.
            this.ConversationIndex = 1;
        }

        /// <summary>
        /// Gets the iOS version of the target device.
        /// </summary>
        public AppleVersion iOSVersion
        {
            get
            {
                return this.protocol.iOSVersion;
            }
        }

        /// <summary>
        /// Gets the Xcode version.
        /// </summary>
        public AppleVersion XcodeVersion
        {
            get
            {
                return this.protocol.XcodeVersion;
            }
        }

        /// <summary>
        /// Gets the DTX protocol that's being wrapped.
        /// </summary>
        public DtxProtocol Protocol
        {
            get
            {
                return protocol;
            }
        }

        /// <summary>
        /// Gets the index of the current conversation.
        /// </summary>
        public int ConversationIndex { get; set; }

        /// <summary>
        /// Gets a logger factory used to create loggers that allow you to monitor internal communication.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not the current <see cref="Dispatcher"/> object should
        /// automatically increment the <see cref="ConversationIndex"/> property when an acknowledgment
        /// is sent to the remote device.
        /// </summary>
        /// <remarks>
        /// If the major <see cref="DtxProtocol.XcodeVersion"/> is higher than 10, this property is <see langword="true"/>,
        /// otherwise this property is <see langword="false"/>.
        /// </remarks>
        public bool AcknowledgeIncrementsConversationIndex
        {
            get
            {
                // For example, Xcode 11 gives true and Xcode 10 gives false. This decides whether
                // Acknowledge and SendError advance ConversationIndex a further step after
                // writing.
                return this.protocol.XcodeVersion.Major > 10;
            }
        }

        /// <summary>
        /// Gets a list of unprocessed response messages.
        /// </summary>
        public DtxMessage[] UnprocessedResponseMessages { get => this.unprocessedMessages.Values.ToArray(); }

        /// <summary>
        /// If set, unprocessed response messages are tracked by the <see cref="UnprocessedResponseMessages"/> property.
        /// </summary>
        public bool TrackUnprocessedMessages { get; set; }

        /// <summary>
        /// Gets or sets the order in which arguments for keyed archives are written.
        /// </summary>
        public NSKeyedArchiveOrder KeyedArchiveOrder { get; set; }

        /// <summary>
        /// Reads a <see cref="MethodInvokeRequestReceivedEventArgs"/> from the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <param name="channel">
        /// The channel to listen on. An empty invoke request is also accepted.
        /// </param>
        /// <param name="name">
        /// The name of the message to accept. If <see langword="null"/>, any message is accepted.
        /// </param>
        /// <returns>
        /// If a method invoke request with the provided name is received, returns a <see cref="MethodInvokeRequestReceivedEventArgs"/>
        /// object that represents the request. If the request is an empty method invoke request, <see langword="null"/> is returned.
        /// </returns>
        public async Task<MethodInvokeRequestReceivedEventArgs?> ReadMethodInvokeRequest(CancellationToken cancellationToken, uint channel, string? name)
        {
            DtxMessage? message = null;

            // Look for message in the unprocessed messages list
            if (unprocessedMessages.Count > 0)
            {
                uint key = 0;

                foreach (var item in this.unprocessedMessages)
                {
                    // A message matches if it is on the requested channel or on its negation. The
                    // sum is unsigned, so with channel 1 a message on channel 0xFFFF_FFFF wraps to
                    // 0 and matches.
                    if (item.Value.Channel == channel || item.Value.Channel + channel == 0)
                    {
                        if (item.Value.MessageType == DtxMessageType.InvokeMethodRequest)
                        {
                            // The payload of an invoke request holds the archived method name; a
                            // null name only matches when no name filter is given.
                            var methodNameFromMessage = (string?)NSKeyedUnarchiver.Unarchive(item.Value.PayloadObject);
                            if (name == null || methodNameFromMessage == name)
                            {
                                // No break here, so when several queued requests match, the one
                                // visited last in the dictionary wins.
                                key = item.Key;
                            }
                        }
                    }
                }

                // A key of 0 means nothing matched. A queued message on channel 0 with
                // conversation 0 also has key 0, so it is never taken from the queue here.
                if (key != 0)
                {
                    message = this.unprocessedMessages[key];
                    this.unprocessedMessages.Remove(key);

                    return MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                }
            }

            // Only reached when the queue held no match; from here on, messages come from the
            // stream.
            if (message == null)
            {
                message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);
            }

            // A null message means the stream has ended; the loop exits and the method returns
            // null.
            while (message != null)
            {
                if (message.Channel == channel || message.Channel + channel == 0)
                {
                    switch (message.MessageType)
                    {
                        case DtxMessageType.InvokeMethodRequest:
                            string? receivedName = (string?)NSKeyedUnarchiver.Unarchive(message.PayloadObject);
                            logger.LogDebug($"Dispatcher {dispatcherId}: Read a method invoke request for method {receivedName}");

                            // An empty invoke request is logged and skipped, and the loop reads
                            // the next message.
                            if (receivedName == null)
                            {
                                this.logger.LogWarning($"Dispatcher {dispatcherId}: Got an empty method invoke request. Request {message}, payload {message.PayloadObject?.ToXmlPropertyList()}, auxiliary objects {string.Join(Environment.NewLine, message.AuxiliaryObjects.Select(m => m?.ToXmlPropertyList()).ToArray())}");
                            }
                            else if (name != null)
                            {
                                if (name == receivedName)
                                {
                                    return MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                                }
                                else
                                {
                                    // Add the message to the unprocessed messages list. It'll be
                                    // processed by the ReadResponseMessage() later.
                                    this.unprocessedMessages.Add(GetMessageKey(message), message);
                                    // The request is queued under its channel/conversation key
                                    // before the error is logged. Add throws if that key is
                                    // already queued.
                                    this.logger.LogError($"Dispatcher {dispatcherId}: Expected an invoke request for method {name} but got method {receivedName} instead");
                                }
                            }
                            else
                            {
                                return MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                            }

                            break;
                        case DtxMessageType.Error:
                            var exception = message.ToException();
                            logger.LogError($"Dispatcher {dispatcherId}: Received an error: {exception.Message}");
                            // An error message on the requested channel ends the read by throwing
                            // the exception it carries.
                            throw exception;
                        default:
                            this.logger.LogError($"Dispatcher {dispatcherId}: Expected a method invoke request but received a {message.MessageType} instead");
                            // Any other message type on this channel is treated as a protocol
                            // violation, not queued.
                            throw new InstrumentsException($"Expected a method invoke request but received a {message.MessageType} message instead");
                    }
                }
                else
                {
                    // Add the message to the unprocessed messages list. It'll be
                    // processed by the ReadResponseMessage() later.
                    if (!unprocessedMessages.ContainsKey(GetMessageKey(message)))
                    {
                        this.unprocessedMessages.Add(GetMessageKey(message), message);
                    }
                }

                message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);
            }

            logger.LogInformation($"Dispatcher {dispatcherId}: Read an empty message; exiting.");

            return null;
        }

        /// <summary>
        /// Reads a response message from the channel.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <param name="channel">
        /// The channel that the message must be from.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation that the message must be from, or <c>-1</c> for any conversation.
        /// </param>
        /// <returns>
        /// The <see cref="DtxMessage"/> that was read. If no message is read, <see langword="null"/> is returned.
        /// </returns>
        public async Task<DtxMessage> ReadResponseMessage(CancellationToken cancellationToken, uint channel, int conversationIndex)
        {
            DtxMessage? message = null;
            // This value is always overwritten before it is used: it is reset to 0 below or
            // replaced when a message is read.
            uint key = GetMessageKey(channel, conversationIndex);

            // First, check if there is an unprocessed response messages
            if (message == null)
            {
                if (unprocessedMessages.Count > 0)
                {
                    // Zero doubles as "not found", so a queued message whose key is 0 is never
                    // returned from here.
                    key = 0;

                    foreach (var item in this.unprocessedMessages)
                    {
                        // Unlike ReadMethodInvokeRequest, the first match is taken, in dictionary
                        // order.
                        if (IsResponse(item.Value, channel, conversationIndex))
                        {
                            key = GetMessageKey(item.Value);
                            break;
                        }
                    }

                    if (key != 0)
                    {
                        message = this.unprocessedMessages[key];
                        this.unprocessedMessages.Remove(key);
                    }
                }
            }

            if (message == null)
            {
                message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);

                // Reads until a response for this channel and conversation arrives, or until the
                // stream ends and null is returned despite the non-nullable type.
                while (message != null && !IsResponse(message, channel, conversationIndex))
                {
                    // If we got a method invoke request, handle it now. We also send an event
                    if (message.MessageType == DtxMessageType.InvokeMethodRequest && this.UseEvents)
                    {
                        this.ProcessMessage(message);
                    }
                    else if (this.TrackUnprocessedMessages)
                    {
                        // Add throws if a message with the same channel/conversation key is
                        // already queued.
                        this.unprocessedMessages.Add(GetMessageKey(message), message);
                    }

                    message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);
                }
            }

            return message!;
        }

        /// <summary>
        /// Reads a multi-part response from the device on the specied channel.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response is expected.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the response.
        /// </param>
        /// <returns>
        /// An asynchronous task. The task result is a collection of objects that represent the response.
        /// </returns>
        public async Task<Collection<object?>> ReadMultipartResponse(CancellationToken cancellationToken, uint channel, int conversationIndex)
        {
            // Collects one value per result message, in arrival order, until the multipart
            // acknowledgement arrives.
            Collection<object?> values = new();
            DtxMessage? message = null;

            // Add all the messages of the reply
            message = await ReadResponseMessage(cancellationToken, channel, -1).ConfigureAwait(false);
            while (message != null && message.MessageType != DtxMessageType.AcknowledgeMultilpart)
            {
                // Only the three result message types may appear as parts; any other type,
                // including Error, aborts the read.
                if (message.MessageType != DtxMessageType.CompressedInvokeMethodResult
                    && message.MessageType != DtxMessageType.BinaryInvokeMethodResult
                    && message.MessageType != DtxMessageType.InvokeMethodResult)
                {
                    throw new InstrumentsException($"Expected a multi part response but got {message.MessageType}.");
                }

                values.Add(message.ExtractResponseValue());
                message = await ReadResponseMessage(cancellationToken, channel, -1).ConfigureAwait(false);
            }

            // A null from the reader means the stream ended before the closing acknowledgement.
            if (message == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            // The loop only stops on an acknowledgement or null, so this throws when the closing
            // acknowledgement belongs to another conversation.
            if ((message.MessageType != DtxMessageType.AcknowledgeMultilpart)
                || message.ConversationIndex != conversationIndex)
            {
                throw new InstrumentsException();
            }

            return values;
        }

        /// <summary>
        /// Reads a response from the device on the specied channel.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response is expected.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the response.
        /// </param>
        /// <returns>
        /// An asynchronous task. The task result is an object that represents the response.
        /// </returns>
        public async Task<object?> ReadResponse(CancellationToken cancellationToken, uint channel, int conversationIndex)
        {
            DtxMessage message = await this.ReadResponseMessage(cancellationToken, channel, conversationIndex).ConfigureAwait(false);

            // ReadResponseMessage returns null when the stream ends, even though its return type
            // is non-nullable.
            if (message == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            return message.ExtractResponseValue();
        }

        /// <summary>
        /// Reads a <see cref="DtxMessage"/> from the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An asynchronous task. The task result is the next DTX message that was received from the Instruments server.
        /// If no message was received, <see langword="null"/> is returned.
        /// </returns>
        public virtual async Task<DtxMessage?> ReadMessage(CancellationToken cancellationToken)
        {
            // The protocol serializes reads, so concurrent callers each receive whole messages.
            DtxMessage? message = await this.protocol.ReadDtxMessageAsync(cancellationToken);

            if (message != null)
            {
                logger.LogDebug($"Dispatcher {dispatcherId}: Rx: {message}");
            }

            return message;
        }

        /// <summary>
        /// Reads a <see cref="DtxMessage"/> from the specified channel.
        /// </summary>
        /// <param name="channel">
        /// The channel to listen on.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An asynchronous task. The task result is the next DTX message that was received from the Instruments server
        /// on the specified channel. If no message was received, <see langword="null"/> is returned.
        /// </returns>
        public async Task<DtxMessage?> ReadMessage(uint channel, CancellationToken cancellationToken)
        {
            DtxMessage? message = null;

            // Ignore all messages that are not from the desired channel
            message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);
            // Uses the same match as elsewhere: the exact channel, or one whose unsigned sum with
            // the requested channel wraps to 0.
            while (message != null && (message.Channel != channel && message.Channel + channel != 0))
            {
                if (this.TrackUnprocessedMessages)
                {
                    // Add throws if a message with the same channel/conversation key is already
                    // queued.
                    this.unprocessedMessages.Add(GetMessageKey(message), message);
                }

                message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);
            }

            return message;
        }

        /// <summary>
        /// Invokes a message on the device.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the message.
        /// </param>
        /// <param name="expectsReply">
        /// If <see langword="true"/>, expects a reply from the device. If <see langword="false"/>, no
        /// response is sent.
        /// </param>
        /// <param name="name">
        /// The name of the method that should be invoked.
        /// </param>
        /// <param name="arguments">
        /// The arguments that should be passed to the method.
        /// </param>
        /// <param name="reuseObjectIds">
        /// Depending on the iOS version and DTX message type, the object ID can be omitted if it's
        /// the same as the last one used.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An asynchronous task. The task result is the conversation index of the message. Use this to
        /// correlate a response to the method invocation request to the request itself.
        /// </returns>
        public async Task<int> Invoke(int channelIndex, bool expectsReply, string name, object?[] arguments, bool reuseObjectIds, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(name);
            ArgumentNullException.ThrowIfNull(arguments);

            DtxMessage? message = null;

            // Keep the conversation index of this message. It's used to match requests to replies
            int conversationIndex = this.ConversationIndex;

            // Compose the message
            message = new DtxMessage()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)this.ConversationIndex,
                ExpectsReply = expectsReply,
                IsReply = false,
                MessageType = DtxMessageType.InvokeMethodRequest
            };

            // The method name is archived as the payload. The arguments become auxiliary objects
            // below, in order.
            message.PayloadObject = NSKeyedArchiver.FromObject(name, null, this.KeyedArchiveOrder);
            foreach (object? argument in arguments)
            {
                // Integers are sent as plain numbers and property-list objects as they are.
                // Anything else is keyed-archived using KeyedArchiveOrder.
                if (argument is int n)
                {
                    message.AuxiliaryObjects.Add(new NSNumber(n));
                }
                else if (argument is Claunia.PropertyList.NSObject m)
                {
                    message.AuxiliaryObjects.Add(m);
                }
                else if (argument == null)
                {
                    // A null argument keeps its position as a null auxiliary slot.
                    message.AuxiliaryObjects.Add(null!);
                }
                else
                {
                    message.AuxiliaryObjects.Add(NSKeyedArchiver.FromObject(argument, null, this.KeyedArchiveOrder));
                }
            }

            logger.LogDebug($"{dispatcherId}: Tx: {message}");
            await this.protocol.WriteDtxMessageAsync(message, reuseObjectIds, cancellationToken).ConfigureAwait(false);
            // This runs only if the write completed; a failed or cancelled write leaves
            // ConversationIndex unchanged.
            this.ConversationIndex++;

            return conversationIndex;
        }

        /// <summary>
        /// Acknowledges the receipt of a <see cref="DtxMessage"/>.
        /// </summary>
        /// <param name="message">
        /// The <see cref="DtxMessage"/> to acknowledge.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public Task Acknowledge(DtxMessage message, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Channel and conversation are cast from uint to int. Values above int.MaxValue become
            // negative, and are cast back to the same bits when the acknowledgement is built.
            return this.Acknowledge((int)message.Channel, (int)message.ConversationIndex, cancellationToken);
        }

        /// <summary>
        /// Acknowledges the receipt of a <see cref="DtxMessage"/>.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which the message that is being responded to was received.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the message that is being acknowledged. If this parameter is
        /// <see langword="null"/>, the conversation index of the current instance is used.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task Acknowledge(int channelIndex, int? conversationIndex, CancellationToken cancellationToken)
        {
            DtxMessage? message = null;

            // Compose the message
            if (!conversationIndex.HasValue)
            {
                // Post-increment: the current index is used and the counter advances. Under Xcode
                // above 10 it advances once more after the write, so a null index moves it by two.
                conversationIndex = this.ConversationIndex++;
            }

            // Compose the message
            message = new DtxMessage()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)conversationIndex!,
                ExpectsReply = false,
                IsReply = true,
                MessageType = DtxMessageType.MethodCompleted
            };

            logger.LogDebug($"{dispatcherId}: Tx: {message}");

            // The acknowledgement carries no payload, so object ID reuse is turned off.
            await this.protocol.WriteDtxMessageAsync(message, reuseObjectIds: false, cancellationToken).ConfigureAwait(false);

            if (this.AcknowledgeIncrementsConversationIndex)
            {
                this.ConversationIndex++;
            }
        }

        /// <summary>
        /// Sends an error back to the device.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which the message that is being responded to was received.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the message that is being acknowledged. If this parameter is
        /// <see langword="null"/>, the conversation index of the current instance is used.
        /// </param>
        /// <param name="error">
        /// The <see cref="NSError"/> to write.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task SendError(int channelIndex, int? conversationIndex, NSError error, CancellationToken cancellationToken)
        {
            DtxMessage? message = null;

            // Compose the message
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            if (!conversationIndex.HasValue)
            {
                // As in Acknowledge, a null index consumes the current value and may advance the
                // counter again after the write.
                conversationIndex = this.ConversationIndex++;
            }

            message = new DtxMessage()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)conversationIndex!,
                ExpectsReply = false,
                IsReply = true,
                MessageType = DtxMessageType.Error,
                PayloadObject = NSKeyedArchiver.FromObject(error, null, this.KeyedArchiveOrder)
            };

            logger.LogDebug($"{dispatcherId}: Tx: {message}");

            // Unlike the other sends, errors are written with object ID reuse and equal UIDs both
            // enabled.
            await this.protocol.WriteDtxMessageAsync(message, reuseObjectIds: true, uidsAreEqual: true, cancellationToken).ConfigureAwait(false);

            if (this.AcknowledgeIncrementsConversationIndex)
            {
                this.ConversationIndex++;
            }
        }

        /// <summary>
        /// Sends a message with <see cref="DtxMessageType.CloseChannel"/>.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel to close.
        /// </param>
        /// <param name="expectsReply">
        /// If <see langword="true"/>, this method waits for a reply from the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task SendNoData5(int channelIndex, bool expectsReply, CancellationToken cancellationToken)
        {
            DtxMessage message = new()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)this.ConversationIndex++,
                ExpectsReply = expectsReply,
                IsReply = false,
                MessageType = DtxMessageType.CloseChannel
            };

            logger.LogDebug($"{dispatcherId}: Tx: {message}");
            await this.protocol.WriteDtxMessageAsync(message, reuseObjectIds: false, cancellationToken).ConfigureAwait(false);

            if (expectsReply)
            {
                // The reply value is read and discarded. It throws if the stream ends before the
                // reply arrives.
                await this.ReadResponse(cancellationToken, (uint)channelIndex, (int)message.ConversationIndex).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends a method invocation result.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel to send the response on.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation.
        /// </param>
        /// <param name="result">
        /// The response to send.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task SendResponse(int channelIndex, int conversationIndex, Claunia.PropertyList.NSObject result, CancellationToken cancellationToken)
        {
            DtxMessage message = new()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)conversationIndex,
                ExpectsReply = false,
                IsReply = true,
                MessageType = DtxMessageType.InvokeMethodResult,
                PayloadObject = result
            };

            // Advanced before the write, so the counter moves even if the write fails. The
            // response itself keeps the caller's conversation index.
            this.ConversationIndex++;
            logger.LogDebug($"{dispatcherId}: Tx: {message}");
            await protocol.WriteDtxMessageAsync(message, reuseObjectIds: false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes the current object.
        /// </summary>
        public void Dispose()
        {
            this.protocol.Dispose();
        }

        /// <summary>
        /// Determines whether the specified message is a response to the message with the specified channel and
        /// conversation.
        /// </summary>
        /// <param name="message">
        /// The message which may or may not be a response to the specified message.
        /// </param>
        /// <param name="channel">
        /// The channel of the message.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the message, or <c>-1</c> for any conversation.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the two messages represent a request and a response;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        private static bool IsResponse(DtxMessage message, uint channel, int conversationIndex)
        {
            // Invoke requests are never treated as responses, even when channel and conversation
            // match.
            if (message.MessageType == DtxMessageType.InvokeMethodRequest)
            {
                return false;
            }

            if ((message.Channel != channel && message.Channel + channel != 0))
            {
                return false;
            }

            // A negative conversationIndex acts as a wildcard. Otherwise the int is compared with
            // the uint index after conversion to long.
            return conversationIndex < 0
                || message.ConversationIndex == conversationIndex;
        }

        /// <summary>
        /// Calls the MethodInvokeRequestReceived handlers synchronously.
        /// </summary>
        protected void OnMethodInvokeRequestReceived(MethodInvokeRequestReceivedEventArgs e)
        {
            this.MethodInvokeRequestReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Calls the MethodResponseReceived handlers synchronously.
        /// </summary>
        protected void OnMethodResponseRecieved(MethodResponseReceivedEventArgs e)
        {
            this.MethodResponseReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Dispatches a received message to the matching event. Message types other than requests
        /// and results are ignored without notice.
        /// </summary>
        protected void ProcessMessage(DtxMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            switch (message.MessageType)
            {
                case DtxMessageType.InvokeMethodRequest:
                    var receivedEventArgs = MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                    this.OnMethodInvokeRequestReceived(receivedEventArgs);

                    // Handled is only read after all handlers have run. An unhandled request is
                    // logged; no error is sent back to the device.
                    if (!receivedEventArgs.Handled)
                    {
                        this.logger.LogError($"Dispatcher {dispatcherId}: An invoke method request was not handled: {message}");
                    }

                    break;

                case DtxMessageType.BinaryInvokeMethodResult:

                case DtxMessageType.InvokeMethodResult:

                case DtxMessageType.CompressedInvokeMethodResult:

                    // Unlike ReadResponse, the payload is unarchived directly, without
                    // ExtractResponseValue.
                    var args = new MethodResponseReceivedEventArgs(
                        (int)message.Channel,
                        (int)message.ConversationIndex,
                        NSKeyedUnarchiver.Unarchive(message.PayloadObject));

                    this.OnMethodResponseRecieved(args);
                    break;
            }
        }

        /// <summary>
        /// Gets a 32-bit unsigned key value that can be used to store or retrieve messages.
        /// </summary>
        /// <param name="message">
        /// The message for which to retrieve the key value.
        /// </param>
        /// <returns>
        /// A 32-bit unsigned key that consist of the channel of the message
        /// in the high 16 bits, and the conversation index in the low 16 bits.
        /// For instance, for a message on channel 1 with conversation index 2,
        /// the returned value is <c>0x0001_0002</c>.
        /// </returns>
        private static uint GetMessageKey(DtxMessage message)
        {
            return GetMessageKey(message.Channel, (int)message.ConversationIndex);
        }

        /// <summary>
        /// Gets a 32-bit unsigned key value that can be used to store or retrieve messages.
        /// </summary>
        /// <param name="channel">
        /// The channel for which the message will be stored or retrieved.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index to which the message belongs.
        /// </param>
        /// <returns>
        /// A 32-bit unsigned key that consist of the channel of the message
        /// in the high 16 bits, and the conversation index in the low 16 bits.
        /// For instance, for a message on channel 1 with conversation index 2,
        /// the returned value is <c>0x0001_0002</c>.
        /// </returns>
        private static uint GetMessageKey(uint channel, int conversationIndex)
        {
            // Keeps only the low 16 bits of each part, so keys collide above 0xFFFF. For example,
            // channel 1 with conversation 0x1_0002 also gives 0x0001_0002. A negative channel such
            // as 0xFFFF_FFFF maps to 0xFFFF in the high half.
            return ((channel & 0xFF_FF) << 16) | (uint)(conversationIndex & 0xFF_FF);
        }
    }
}
