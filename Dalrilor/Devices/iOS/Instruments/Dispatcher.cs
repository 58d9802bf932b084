using Claunia.PropertyList;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Sends <see cref="DtxMessage"/> objects to the connected device, and receives <see cref="DtxMessage"/>
    /// objects from the connected device.
    /// </summary>
    public class Dispatcher : IDispatcher
    {
        /// <summary>
        /// Used to generate a unique ID for each <see cref="Dispatcher"/> instance.
        /// This can be handy for debugging and diagnostics purposes.
        /// </summary>
        private static readonly object GlobalDispatcherIdLock = new object();

        /// <summary>
        /// Used to generate a unique ID for each <see cref="Dispatcher"/> instance.
        /// </summary>
        private static int nextDispatcherId = 0;

        /// <summary>
        /// The ID of the current dispatcher instance.
        /// </summary>
        private readonly int dispatcherId;

        /// <summary>
        /// Creates a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to use to read and write <see cref="DtxMessage"/> objects.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The version of Xcode which is used to communicate with the iOS device.
        /// </param>
        public Dispatcher(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion)
            : this(stream, stream, iosVersion, xcodeVersion)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="input">
        /// The <see cref="Stream"/> from which to read incoming <see cref="DtxMessage"/> objects.
        /// </param>
        /// <param name="output">
        /// The <see cref="Stream"/> to which to write outgoing <see cref="DtxMessage"/> objects.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The version of Xcode which is used to communicate with the iOS device.
        /// </param>
        public Dispatcher(Stream input, Stream output, AppleVersion iosVersion, AppleVersion xcodeVersion) :
            this(new DtxReader(input), new BinaryWriter(output), iosVersion, xcodeVersion)
        { }

        /// <summary>
        /// Prohibits multiple threads from writing data to the stream at the same time.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);

        /// <summary>
        /// Prohibits multiple threads from reading data from the stream at the same time.
        /// </summary>
        private readonly SemaphoreSlim readLock = new SemaphoreSlim(1);

        /// <summary>
        /// Used to store messages that are read from the stream when there is no reader.
        /// To make sure that messages are read in chronological order, the key is the
        /// index of conversation, which is unique within a connection.
        /// </summary>
        private readonly Dictionary<uint, DtxMessage> unprocessedMessages = new Dictionary<uint, DtxMessage>();

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Dispatcher"/> should raise events when it receives
        /// invokes for a method it did not request.
        /// </summary>
        public bool UseEvents { get; set; } = true;

        /// <summary>
        /// Creates a new instance of the <see cref="Dispatcher"/> class.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="DtxReader"/> from which to read incoming <see cref="DtxMessage"/> objects.
        /// </param>
        /// <param name="writer">
        /// The <see cref="BinaryWriter"/> to which to write outgoing <see cref="DtxMessage"/> objects.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The version of Xcode which is used to communicate with the iOS device.
        /// </param>
        internal Dispatcher(DtxReader reader, BinaryWriter writer, AppleVersion iosVersion, AppleVersion xcodeVersion)
        {
            // The lock makes the increment and the read one step, so two dispatchers built on
            // different threads never share an ID. The first instance gets ID 1.
            lock (GlobalDispatcherIdLock)
            {
                nextDispatcherId++;
                this.dispatcherId = Dispatcher.nextDispatcherId;
            }

            DispatcherEventSource.Instance.CreatingDispatcher(this.dispatcherId);

            // The reader and writer are checked before the versions, so a null stream is reported
            // as "reader" or "writer" rather than as a version error.
            this.Reader = reader ?? throw new ArgumentNullException(nameof(reader));
            this.Writer = writer ?? throw new ArgumentNullException(nameof(writer));
            // Outgoing conversations start at 1, not 0. A lookup key of 0 in the
            // unprocessed-message scans means "nothing found", so channel 0 with conversation 0
            // could never be picked from the held-back messages.
            this.ConversationIndex = 1;
            this.iOSVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.XcodeVersion = xcodeVersion ?? throw new ArgumentNullException(nameof(xcodeVersion));
        }

        /// <summary>
        /// Occurs when the device sends a method invoke request which was not requested.
        /// </summary>
        public event EventHandler<MethodInvokeRequestReceivedEventArgs> MethodInvokeRequestReceived;

        /// <summary>
        /// Occurs when a method completed message is received.
        /// </summary>
        public event EventHandler<MethodCompletedReceivedEventArgs> MethodCompletedRecieved;

        /// <summary>
        /// Occurs when a method response is received.
        /// </summary>
        public event EventHandler<MethodResponseReceivedEventArgs> MethodResponseReceived;

        /// <summary>
        /// Occurs when an error is received.
        /// </summary>
        public event EventHandler<ErrorReceivedEventArgs> ErrorReceived;

        /// <summary>
        /// Occurs when a message has been sent to the device.
        /// </summary>
        public event EventHandler<MessageSentEventArgs> MessageSent;

        /// <summary>
        /// Gets or sets the <see cref="BinaryWriter"/> to which to write outgoing <see cref="DtxMessage"/> objects.
        /// </summary>
        public BinaryWriter Writer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the ID of the next conversation ID to be used.
        /// </summary>
        public int ConversationIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the iOS version of the device.
        /// </summary>
        public AppleVersion iOSVersion
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the version of Xcode which is being used to communicate with the iOS device.
        /// </summary>
        public AppleVersion XcodeVersion
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets a value indicating whether the 'Copy' method should wait for a method to
        /// complete or not.
        /// </summary>
        public bool CopyExpectsReply
        {
            get
            {
                // When this is true, every write passes it to WriteDtxMessageAsync. For example,
                // Xcode 9 gives true and Xcode 10 gives false.
                return this.XcodeVersion.Major < 10;
            }
        }

        /// <summary>
        /// Gets a value indicating whether acknowledgements increment the conversation ID, which is the case as of Xcode 11.
        /// </summary>
        public bool AcknowledgeIncrementsConversationIndex
        {
            get
            {
                // Acknowledge and SendError only take an extra conversation index when this is
                // true. Xcode 11 and later give true, and Xcode 10 gives false.
                return this.XcodeVersion.Major > 10;
            }
        }

        /// <summary>
        /// Gets an array of unprocessed response messages.
        /// </summary>
        public DtxMessage[] UnprocessedResponseMessages
        {
            get
            {
                // The array is a snapshot. Messages added or removed later are not reflected in
                // it, and its order follows the dictionary, not arrival.
                lock (this.unprocessedMessages)
                return unprocessedMessages.Values.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Dispatcher"/> should add unprocessed messages
        /// to its <see cref="unprocessedMessages"/> list.
        /// The <see cref="Dispatcher"/> may not be able to handle high numbers of unprocessed messages; e.g. in
        /// high-bitrate screen casting. Setting this value to <c>false</c> will allow the <see cref="Dispatcher"/>
        /// to work with zero-length length buffers to minimize load on the system.
        /// </summary>
        public bool TrackUnprocessedMessages { get; set; }

        /// <summary>
        /// Gets or sets the ordering of <see cref="MethodInvocationDescription"/> objects which are stored
        /// in the <see cref="DtxMessage.PayloadObject"/> and <see cref="DtxMessage.AuxiliaryObjects"/> lists.
        /// </summary>
        public NSKeyedArchiveOrder KeyedArchiveOrder { get; set; }

        /// <summary>
        /// Gets the factory used to create loggers for this dispatcher.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; } = Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance;

        /// <summary>
        /// Closes the streams the dispatcher reads from and writes to.
        /// </summary>
        public void Dispose()
        {
            this.Reader.Dispose();
            this.Writer.Dispose();
        }

        /// <summary>
        /// Gets the <see cref="DtxReader"/> that <see cref="Dispatcher"/> uses to read <see cref="DtxMessage"/> objects.
        /// </summary>
        internal DtxReader Reader
        {
            get;
            private set;
        }

        /// <summary>
        /// Attempts to read a method invoke request from the underlying stream.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <param name="channel">
        /// The channel on which the method invoke request should be received.
        /// </param>
        /// <param name="name">
        /// The name of the method to which the invoke refers.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns a <see cref="MethodInvokeRequestReceivedEventArgs"/> object
        /// containing details about the method invoke request which was received.
        /// </returns>
        public async Task<MethodInvokeRequestReceivedEventArgs> ReadMethodInvokeRequest(CancellationToken cancellationToken, uint channel, string name)
        {
            // The held-back messages are searched before any new read, so a matching request that
            // was stored earlier by another reader is returned first.
            DtxMessage message = null;

            // First, if there are messages in the unprocessed messages list, process them before
            // reading further data.
            lock (this.unprocessedMessages)
            if (unprocessedMessages.Count > 0)
            {
                uint found = 0;

                foreach (KeyValuePair<uint, DtxMessage> m in unprocessedMessages)
                {
                    // Two channel codes match when they are equal or when their sum wraps to zero
                    // in unsigned arithmetic. For example, channel 3 matches 0xFFFFFFFD, which is
                    // 3 taken as a negative 32-bit number.
                    if (m.Value.Channel == channel ||
                        m.Value.Channel + channel == 0)
                    {
                        if (m.Value.MessageType == DtxMessageType.InvokeMethodRequest)
                        {
                            string methodName = (string)NSKeyedUnarchiver.Unarchive(m.Value.PayloadObject);

                            // A null name accepts any method. The scan keeps the last match it
                            // sees, not the first.
                            if (name == null || methodName == name)
                            {
                                found = m.Key;
                            }
                        }
                    }
                }

                // A match whose key is 0 counts as not found here and stays in the dictionary.
                if (found != 0)
                {
                    message = this.unprocessedMessages[found];
                    unprocessedMessages.Remove(found);

                    return MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                }
            }

            do
            {
                message = await this.ReadMessage(cancellationToken).ConfigureAwait(false);

                // A null from ReadMessage means the stream gave no message. It is passed back as
                // null, not thrown.
                if (message == null)
                {
                    DispatcherEventSource.Instance.ReadEmptyMessage(this.dispatcherId);
                    return null;
                }

                if (message.Channel != channel && message.Channel + channel != 0)
                {
                    // This message is meant for another channel. It is likely that we have multiple threads
                    // reading from the stream. Instead of dropping the message on the ground, send it to
                    // the other thread.
                    lock (this.unprocessedMessages)
                    if (!this.unprocessedMessages.ContainsKey(GetMessageKey(message)))
                    {
                        unprocessedMessages.Add(GetMessageKey(message), message);
                    }

                    continue;
                }

                switch (message.MessageType)
                {
                    case DtxMessageType.Error:
                        Exception error = message.ToException();

                        DispatcherEventSource.Instance.ErrorReceived(this.dispatcherId, error.Message);
                        // A device error on this channel is thrown, not stored, so the caller's
                        // wait ends with an exception.
                        throw error;

                    case DtxMessageType.InvokeMethodRequest:
                        string receivedMethodName = (string)NSKeyedUnarchiver.Unarchive(message.PayloadObject);

                        DispatcherEventSource.Instance.ReadMethodInvokeRequest(this.dispatcherId, receivedMethodName);

                        if (receivedMethodName != null)
                        {
                            if (name != null && name != receivedMethodName)
                            {
                                // This is not the name method invoke request we are looking for. Add the method invoke to the
                                // unprocessed messages list, and try to read another message.
                                lock (this.unprocessedMessages)
                                unprocessedMessages.Add(GetMessageKey(message), message);

                                DispatcherEventSource.Instance.InvalidMethodInvokeRequest(this.dispatcherId, name, receivedMethodName);
                                continue;
                            }

                            return MethodInvokeRequestReceivedEventArgs.FromMessage(message);
                        }

                        // It's seen when the device is disconnected from the
                        // network while we're trying to read from it.
                        DispatcherEventSource.Instance.EmptyMethodInvokeRequest(
                            this.dispatcherId,
                            message.ToString(),
                            message.PayloadObject.ToXmlPropertyList(),
                            String.Join(Environment.NewLine, message.AuxiliaryObjects.Select(m => m.ToXmlPropertyList()).ToArray()));

                        // A request with no readable method name is logged and skipped, and the
                        // loop reads the next message.
                        break;

                    default:
                        DispatcherEventSource.Instance.NotAMethodInvokeRequest(this.dispatcherId, message.MessageType);
                        // Any other message type on this channel ends the wait with an exception.
                        // It is not held back for other readers.
                        throw new InstrumentsException($"Expected a method invoke request but received a {message.MessageType} message instead");
                }
            } while (true);
        }

        /// <summary>
        /// Attempts to read a response to a previously sent method invoke from the underlying stream.
        /// This method will raise the <see cref="MethodInvokeRequestReceived"/> event when a method invoke
        /// is received which does not match <paramref name="conversationIndex"/>.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response should be received.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation for which to read the response.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns a <see cref="DtxMessage"/> object representing
        /// the response.
        /// </returns>
        public async Task<DtxMessage> ReadResponseMessage(CancellationToken cancellationToken, uint channel, int conversationIndex = -1)
        {
            DtxMessage responseMessage = null;
            // This computed key is only a starting value. If the dictionary has entries it is
            // reset to 0 and found again by scanning.
            uint messageKey = GetMessageKey(channel, conversationIndex);

            // responseMessage is always null at this point, so only the count decides whether the
            // scan runs.
            lock (this.unprocessedMessages)
            if (responseMessage == null && unprocessedMessages.Count > 0)
            {
                messageKey = 0;

                foreach (KeyValuePair<uint, DtxMessage> m in unprocessedMessages)
                {
                    if (IsResponse(m.Value, channel, conversationIndex))
                    {
                        messageKey = GetMessageKey(m.Value);
                        break;
                    }
                }

                // A stored response whose key is 0 is treated as not found and stays in the
                // dictionary.
                if (messageKey != 0)
                {
                    responseMessage = this.unprocessedMessages[messageKey];
                    unprocessedMessages.Remove(messageKey);
                }
            }

            // The loop reads until IsResponse accepts a message. Messages it rejects are raised
            // as events or stored, and the loop reads again. A
            // null read makes the loop read again rather than return.
            while (responseMessage == null)
            {
                responseMessage = await this.ReadMessage(cancellationToken).ConfigureAwait(false);

                if (responseMessage != null && !IsResponse(responseMessage, channel, conversationIndex))
                {
                    // We received a message which is not a valid response for the current call,
                    // for example because its conversation ID does not match the expected conversation ID.
                    // This can happen when the device sends a method invoke even though we did not
                    // request one.
                    if (responseMessage.MessageType == DtxMessageType.InvokeMethodRequest &&
                        this.UseEvents)
                    {
                        // With UseEvents set, an unrequested invoke is handed to the event
                        // handlers and is not stored.
                        this.ProcessMessage(responseMessage);
                    }
                    else if (this.TrackUnprocessedMessages)
                    {
                        // With tracking off, a message that is not a response is neither stored
                        // nor raised as an event. Add throws if an entry with the same 16-bit key
                        // is already present.
                        lock (this.unprocessedMessages)
                        this.unprocessedMessages.Add(GetMessageKey(responseMessage), responseMessage);
                    }

                    responseMessage = null;
                }
            }

            return responseMessage;
        }

        /// <summary>
        /// Attempts to read a response to a previously sent method invoke from the underlying stream.
        /// If the method call returns multiple return values, this method will read and return those
        /// return values. This method will raise the <see cref="MethodInvokeRequestReceived"/> event
        /// when a method invoke is received which does not match <paramref name="conversationIndex"/>.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response should be received.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation for which to read the response.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns a <see cref="Collection{T}"/> object containing
        /// the return values of the method call.
        /// </returns>
        public async Task<Collection<object>> ReadMultipartResponse(CancellationToken cancellationToken, uint channel, int conversationIndex)
        {
            Collection<object> values = new Collection<object>();

            DtxMessage lastReadMessage;

            // Passing -1 makes IsResponse accept any conversation on the channel. The check
            // against conversationIndex happens only once MethodCompleted arrives.
            while ((lastReadMessage = await this.ReadResponseMessage(cancellationToken, channel, -1).ConfigureAwait(false)) != null &&
                lastReadMessage.MessageType != DtxMessageType.MethodCompleted)
            {
                if (lastReadMessage.MessageType != DtxMessageType.CompressedInvokeMethodResult &&
                    lastReadMessage.MessageType != DtxMessageType.BinaryInvokeMethodResult &&
                    lastReadMessage.MessageType != DtxMessageType.InvokeMethodResult)
                {
                    // Any type other than the three result kinds, or MethodCompleted, aborts the
                    // read and loses the values gathered so far.
                    throw new InstrumentsException();
                }

                values.Add(lastReadMessage.ExtractResponseValue());
            }

            if (lastReadMessage == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }
            else if (lastReadMessage.MessageType != DtxMessageType.MethodCompleted || lastReadMessage.ConversationIndex != conversationIndex)
            {
                throw new InstrumentsException();
            }

            return values;
        }

        /// <summary>
        /// Attempts to read a response to a previously sent method invoke from the underlying stream.
        /// This method will raise the <see cref="MethodInvokeRequestReceived"/> event when a method invoke
        /// is received which does not match <paramref name="conversationIndex"/>.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response should be received.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation for which to read the response.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns the result of the method invocation.
        /// </returns>
        public async Task<object> ReadResponse(CancellationToken cancellationToken, uint channel, int conversationIndex)
        {
            DtxMessage message = await this.ReadResponseMessage(cancellationToken, channel, conversationIndex).ConfigureAwait(false);

            if (message == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            // An Error message throws here through ExtractResponseValue, and MethodCompleted
            // yields null.
            return message.ExtractResponseValue();
        }

        /// <summary>
        /// Attempts to read the next incoming message.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns a <see cref="DtxMessage"/> object representing the
        /// incoming message.
        /// </returns>
        public virtual async Task<DtxMessage> ReadMessage(CancellationToken cancellationToken)
        {
            // Only one read runs on the stream at a time, but each caller takes the next message
            // whatever its channel. The channel-filtering methods store messages that belong to
            // others.
            await this.readLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                DtxMessage incomingMessage = await this.Reader.ReadDtxMessageAsync(cancellationToken).ConfigureAwait(false);

                if (incomingMessage != null)
                {
                    DispatcherEventSource.Instance.MessageReceived(this.dispatcherId, incomingMessage.ToString());
                }

                return incomingMessage;
            }
            finally
            {
                // The lock is released even when the read throws or is cancelled, so later reads
                // are not blocked.
                this.readLock.Release();
            }
        }

        /// <summary>
        /// Attempts to read the next incoming message. If the incoming message is meant for
        /// another channel, the incoming message is added to the <see cref="unprocessedMessages"/>
        /// list.
        /// </summary>
        /// <param name="channel">
        /// The channel for which to read messages.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor for cancellation requests while waiting for data
        /// to be read from the stream.
        /// </param>
        /// <returns>
        /// A task which, when completed, returns a <see cref="DtxMessage"/> object representing the
        /// incoming message.
        /// </returns>
        public async Task<DtxMessage> ReadMessage(uint channel, CancellationToken cancellationToken)
        {
            DtxMessage message = null;

            // The loop skips messages for other channels and ends on a match or on null. With
            // tracking off, skipped messages are lost.
            while ((message = await this.ReadMessage(cancellationToken).ConfigureAwait(false)) != null &&
                (message.Channel != channel && message.Channel + channel != 0))
            {
                if (this.TrackUnprocessedMessages)
                {
                    // This Add has no key check, so a stored message with the same 16-bit key
                    // makes it throw.
                    lock (this.unprocessedMessages)
                    unprocessedMessages.Add(GetMessageKey(message), message);
                }
            }

            return message;
        }

        /// <summary>
        /// Writes a method invoke request to the stream, and returns the conversation index.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the method invoke request.
        /// </param>
        /// <param name="expectsReply">
        /// A value indicating whether the stream expects a reply from the server.
        /// </param>
        /// <param name="name">
        /// The name of the method for which to send a method invoke request.
        /// </param>
        /// <param name="arguments">
        /// The arguments to include with the method invoke request.
        /// </param>
        /// <param name="reuseObjectIds">
        /// A value indicating whether to reuse object IDs when converting the contents of the
        /// <paramref name="arguments"/> list to a <see cref="NSDictionary"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation. When the task is completed, its
        /// <see cref="Task{TResult}.Result"/> will contain the conversation index of the method
        /// invocation.
        /// </returns>
        public async Task<int> Invoke(int channelIndex, bool expectsReply, string name, object[] arguments, bool reuseObjectIds, CancellationToken cancellationToken)
        {
            // Only the array itself must be non-null. Null elements are allowed and are sent as
            // null auxiliary objects.
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            DtxMessage message;
            int conversationIndex;

            // WaitAsync sits before the try, so the finally only calls Release when the lock is
            // held.
            await this.sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // The index is read and incremented while the lock is held, so concurrent invokes
                // never share a conversation index.
                conversationIndex = this.ConversationIndex;
                message = new DtxMessage
                {
                    Channel = (uint)channelIndex,
                    ConversationIndex = (uint)this.ConversationIndex,
                    ExpectsReply = expectsReply,
                    IsReply = false,
                    MessageType = DtxMessageType.InvokeMethodRequest,
                };

                message.PayloadObject = NSKeyedArchiver.FromObject(name, null, this.KeyedArchiveOrder);

                foreach (object argument in arguments)
                {
                    // An int is wrapped directly as NSNumber and not archived. Any other
                    // non-NSObject value goes through NSKeyedArchiver.
                    if (argument is int)
                    {
                        message.AuxiliaryObjects.Add(new NSNumber((int)argument));
                    }
                    else if (argument is NSObject)
                    {
                        message.AuxiliaryObjects.Add(argument as NSObject);
                    }
                    else if (argument == null)
                    {
                        message.AuxiliaryObjects.Add(null);
                    }
                    else
                    {
                        message.AuxiliaryObjects.Add(NSKeyedArchiver.FromObject(argument, null, this.KeyedArchiveOrder));
                    }
                }

                DispatcherEventSource.Instance.WritingMessage(this.dispatcherId, message.ToString());

                await this.Writer.BaseStream.WriteDtxMessageAsync(
                    message,
                    this.CopyExpectsReply,
                    reuseObjectIds,
                    cancellationToken).ConfigureAwait(false);

                // The index advances only after a successful write. If the write fails, the same
                // index is used again next time.
                this.ConversationIndex++;
            }
            finally
            {
                sendLock.Release();
            }

            // The event is raised outside the lock, so handlers may send messages without
            // deadlocking.
            this.OnMessageSent(new MessageSentEventArgs(message));

            return conversationIndex;
        }

        /// <summary>
        /// Sends an empty response to a pending request.
        /// </summary>
        /// <param name="message">
        /// The message to which to respond.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task Acknowledge(DtxMessage message, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            return this.Acknowledge((int)message.Channel, (int)message.ConversationIndex, cancellationToken);
        }

        /// <summary>
        /// Sends an empty response to a pending request.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the response.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the response.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Acknowledge(int channelIndex, int? conversationIndex, CancellationToken cancellationToken)
        {
            DtxMessage message;

            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // With no index given, the acknowledgement takes a fresh conversation index of its
                // own. If AcknowledgeIncrementsConversationIndex is also true, the counter moves
                // by 2 in total.
                if (!conversationIndex.HasValue)
                {
                    conversationIndex = this.ConversationIndex;
                    this.ConversationIndex++;
                }

                message = new DtxMessage
                {
                    Channel = (uint)channelIndex,
                    ConversationIndex = (uint)conversationIndex.Value,
                    ExpectsReply = false,
                    IsReply = true,
                    MessageType = DtxMessageType.MethodCompleted,
                };

                DispatcherEventSource.Instance.WritingMessage(this.dispatcherId, message.ToString());

                await this.Writer.BaseStream.WriteDtxMessageAsync(
                    message,
                    this.CopyExpectsReply,
                    reuseObjectIds: false,
                    cancellationToken).ConfigureAwait(false);

                // This increment happens even when the caller supplied the conversation index, so
                // the next outgoing index skips one on Xcode 11 and later.
                if (this.AcknowledgeIncrementsConversationIndex)
                {
                    this.ConversationIndex++;
                }
            }
            finally
            {
                sendLock.Release();
            }

            this.OnMessageSent(new MessageSentEventArgs(message));
        }

        /// <summary>
        /// Sends an error response to a pending request.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the response.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the response.
        /// </param>
        /// <param name="error">
        /// The <see cref="NSError"/> to send to the remote server.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SendError(int channelIndex, int? conversationIndex, NSError error, CancellationToken cancellationToken)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            DtxMessage message;

            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                if (!conversationIndex.HasValue)
                {
                    conversationIndex = this.ConversationIndex;
                    this.ConversationIndex++;
                }

                message = new DtxMessage()
                {
                    Channel = (uint)channelIndex,
                    ConversationIndex = (uint)conversationIndex.Value,
                    ExpectsReply = false,
                    IsReply = true,
                    MessageType = DtxMessageType.Error,
                    PayloadObject = NSKeyedArchiver.FromObject(error, null, this.KeyedArchiveOrder),
                };

                DispatcherEventSource.Instance.WritingMessage(this.dispatcherId, message.ToString());

                // Errors are always written uncompressed, and object IDs are reused.
                await this.Writer.BaseStream.WriteDtxMessageAsync(
                    message,
                    this.CopyExpectsReply,
                    reuseObjectIds: true,
                    useUncompressed: true,
                    cancellationToken).ConfigureAwait(false);

                if (this.AcknowledgeIncrementsConversationIndex)
                {
                    this.ConversationIndex++;
                }
            }
            finally
            {
                sendLock.Release();
            }

            this.OnMessageSent(new MessageSentEventArgs(message));
        }

        /// <summary>
        /// Sends a <see cref="DtxMessageType.CloseChannel"/> message without any associated user data.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the message.
        /// </param>
        /// <param name="expectsReply">
        /// A value indicating whether the stream expects a reply from the server.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SendNoData5(int channelIndex, bool expectsReply, CancellationToken cancellationToken)
        {
            // The lock is taken before the index is read and incremented, so this cannot race
            // with Invoke and give two messages the same index.
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            DtxMessage message = new DtxMessage()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)this.ConversationIndex,
                ExpectsReply = expectsReply,
                IsReply = false,
                MessageType = DtxMessageType.CloseChannel,
            };

            this.ConversationIndex++;

            try
            {
                DispatcherEventSource.Instance.WritingMessage(this.dispatcherId, message.ToString());

                await this.Writer.BaseStream.WriteDtxMessageAsync(
                    message,
                    this.CopyExpectsReply,
                    reuseObjectIds: false,
                    cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }

            // The reply is awaited before MessageSent is raised, so the event fires only after the
            // response arrives or the read throws.
            if (expectsReply)
            {
                await this.ReadResponse(cancellationToken, (uint)channelIndex, (int)message.ConversationIndex).ConfigureAwait(false);
            }

            this.OnMessageSent(new MessageSentEventArgs(message));
        }

        /// <summary>
        /// Sends a response for a previously accepted invoke request.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which to send the response.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation for which to send the response.
        /// </param>
        /// <param name="result">
        /// The result of the method invocation.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel asynchronously waiting
        /// for the data to be written to the stream.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SendResponse(int channelIndex, int conversationIndex, NSObject result, CancellationToken cancellationToken)
        {
            // The reply carries the caller's conversation index, yet the shared counter still
            // increases, and it does so under the lock.
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            DtxMessage message = new DtxMessage()
            {
                Channel = (uint)channelIndex,
                ConversationIndex = (uint)conversationIndex,
                ExpectsReply = false,
                IsReply = true,
                MessageType = DtxMessageType.InvokeMethodResult,
                PayloadObject = result,
            };

            this.ConversationIndex++;

            try
            {
                DispatcherEventSource.Instance.WritingMessage(this.dispatcherId, message.ToString());

                await this.Writer.BaseStream.WriteDtxMessageAsync(
                    message,
                    this.CopyExpectsReply,
                    reuseObjectIds: false,
                    cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }

            this.OnMessageSent(new MessageSentEventArgs(message));
        }

        /// <summary>
        /// Raises the <see cref="MethodInvokeRequestReceived"/> event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MethodInvokeRequestReceivedEventArgs"/> object that contains the
        /// event data.
        /// </param>
        protected void OnMethodInvokeRequestReceived(MethodInvokeRequestReceivedEventArgs e)
        {
            this.MethodInvokeRequestReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="MethodCompletedRecieved"/> event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MethodCompletedReceivedEventArgs"/> object that contains the
        /// event data.
        /// </param>
        protected void OnMethodCompletedRecieved(MethodCompletedReceivedEventArgs e)
        {
            this.MethodCompletedRecieved?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="MethodResponseReceived"/> event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MethodResponseReceivedEventArgs"/> object that contains the
        /// event data.
        /// </param>
        protected void OnMethodResponseRecieved(MethodResponseReceivedEventArgs e)
        {
            this.MethodResponseReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ErrorReceived"/> event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="ErrorReceivedEventArgs"/> object that contains the
        /// event data.
        /// </param>
        protected void OnErrorReceived(ErrorReceivedEventArgs e)
        {
            this.ErrorReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="MessageSent"/> event.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MessageSentEventArgs"/> object that contains the
        /// event data.
        /// </param>
        protected void OnMessageSent(MessageSentEventArgs e)
        {
            this.MessageSent?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the appropriate events for a <see cref="DtxMessage" />. This method is typically
        /// called from <see cref="ReadResponse(CancellationToken, uint, int)"/> when it reads a message
        /// with a conversation index which is different from the action it is currently waiting for. This is
        /// a valid use case, because event handlers for one of the events can return a result, which
        /// would then unblock the async read call.
        /// </summary>
        /// <param name="message">
        /// The <see cref="DtxMessage"/> that was received from the device.
        /// </param>
        protected void ProcessMessage(DtxMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            switch (message.MessageType)
            {
                case DtxMessageType.InvokeMethodRequest:
                    MethodInvokeRequestReceivedEventArgs args = MethodInvokeRequestReceivedEventArgs.FromMessage(message);

                    this.OnMethodInvokeRequestReceived(args);

                    // The event args have a Handled flag. If no handler sets it, the request is
                    // only logged and gets no reply.
                    if (!args.Handled)
                    {
                        DispatcherEventSource.Instance.InvokeMethodRequestNotHandled(this.dispatcherId, message.ToString());
                    }

                    break;

                case DtxMessageType.MethodCompleted:
                    this.OnMethodCompletedRecieved(new MethodCompletedReceivedEventArgs((int)message.Channel, (int)message.ConversationIndex));
                    break;

                case DtxMessageType.InvokeMethodResult:
                case DtxMessageType.BinaryInvokeMethodResult:
                case DtxMessageType.CompressedInvokeMethodResult:
                    this.OnMethodResponseRecieved(new MethodResponseReceivedEventArgs(
                        (int)message.Channel,
                        (int)message.ConversationIndex,
                        NSKeyedUnarchiver.Unarchive(message.PayloadObject)));
                    break;

                case DtxMessageType.Error:
                    this.OnErrorReceived(new ErrorReceivedEventArgs((int)message.Channel, (int)message.ConversationIndex));
                    break;
            }
        }

        /// <summary>
        /// Determines whether a message which has been received from the server is a valid response.
        /// </summary>
        /// <param name="message">
        /// A <see cref="DtxMessage"/> which may be a return value.
        /// </param>
        /// <param name="channel">
        /// The channel on which the response should be received.
        /// </param>
        /// <param name="conversationIndex">
        /// The index of the conversation for which to return the response.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="message"/> is a valid return value for the method invocation
        /// defined by <paramref name="channel"/> and <paramref name="conversationIndex"/>; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsResponse(DtxMessage message, uint channel, int conversationIndex)
        {
            if (message.MessageType == DtxMessageType.InvokeMethodRequest)
            {
                // method invoke requests are not responses.
                return false;
            }

            if (message.Channel != channel && message.Channel + channel != 0)
            {
                return false;
            }

            // A negative conversationIndex accepts any conversation on the channel, which
            // ReadMultipartResponse relies on.
            return conversationIndex < 0 || message.ConversationIndex == conversationIndex;
        }

        /// <summary>
        /// Gets the key value of a <see cref="DtxMessage"/> that is used to store unprocessed messages in the dictionary.
        /// </summary>
        /// <param name="message">
        /// The <see cref="DtxMessage"/> to get the key for.
        /// </param>
        /// <returns>
        /// An unsigned 32-bit integer representing the key to use to store the message in the dictionary.
        /// </returns>
        private static uint GetMessageKey(DtxMessage message)
        {
            return GetMessageKey(message.Channel, (int)message.ConversationIndex);
        }

        /// <summary>
        /// Gets the key value of a <see cref="DtxMessage"/> that is used to store unprocessed messages in the dictionary.
        /// </summary>
        /// <param name="channel">
        /// The channel ID on which the message is communicated.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation ID of the message.
        /// </param>
        /// <returns>
        /// An unsigned 32-bit integer representing the key to use to store the message in the dictionary.
        /// </returns>
        private static uint GetMessageKey(uint channel, int conversationIndex)
        {
            // Only the low 16 bits of each part are kept. For example, channel 2 and conversation
            // 0x10005 give key 0x00020005, the same as conversation 5, so such messages collide.
            return (channel & 0x0000FFFF) << 16 | (uint)(conversationIndex & 0x0000FFFF);
        }
    }
}
