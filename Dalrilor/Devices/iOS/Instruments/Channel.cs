using Dalrilor.iOS.Instruments.Archives;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// A channel of an instruments (DTX) connection: method calls are sent on its index through the
    /// <see cref="IDispatcher"/>, and their replies are read back from the same index.
    /// </summary>
    public abstract class Channel : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Channel"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The <see cref="IDispatcher"/> of the connection.
        /// </param>
        /// <param name="channelIndex">
        /// The index of the channel; 0 is the control channel.
        /// </param>
        protected Channel(IDispatcher dispatcher, int channelIndex)
        {
            this.Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.ChannelIndex = channelIndex;
            this.Dispatcher.MethodInvokeRequestReceived += this.OnMethodInvokeRequestReceived;
        }

        /// <summary>
        /// Gets the dispatcher of the connection.
        /// </summary>
        public IDispatcher Dispatcher { get; }

        /// <summary>
        /// Gets the index of the channel.
        /// </summary>
        public int ChannelIndex { get; }

        /// <summary>
        /// Gets or sets a value indicating whether calls go out on the negated channel index, the
        /// index under which the remote end knows a channel it opened itself.
        /// </summary>
        public bool InvertChannelIndex { get; set; }

        /// <summary>
        /// Handles a method the remote end invokes on this channel outside a reply.
        /// </summary>
        /// <param name="sender">
        /// The dispatcher which read the request.
        /// </param>
        /// <param name="e">
        /// The request.
        /// </param>
        public virtual void HandleMethodInvokeRequest(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Invokes a method which expects no reply.
        /// </summary>
        public Task InvokeAction(string name, CancellationToken cancellationToken, params object[] arguments)
        {
            return this.Dispatcher.Invoke(this.OutgoingIndex, false, name, arguments ?? Array.Empty<object>(), false, cancellationToken);
        }

        /// <summary>
        /// Invokes a method and returns the value of its reply.
        /// </summary>
        public Task<object> InvokeMethod(string name, CancellationToken cancellationToken, params object[] arguments)
        {
            return this.InvokeMethod(name, arguments ?? Array.Empty<object>(), true, cancellationToken);
        }

        /// <summary>
        /// Invokes a method; when <paramref name="expectsReply"/> is set, returns the value of its
        /// reply, else <see langword="null"/> once the call is sent.
        /// </summary>
        public async Task<object> InvokeMethod(string name, object[] arguments, bool expectsReply, CancellationToken cancellationToken)
        {
            int conversationIndex = await this.Dispatcher.Invoke(this.OutgoingIndex, expectsReply, name, arguments, false, cancellationToken).ConfigureAwait(false);

            if (!expectsReply)
            {
                return null;
            }

            return await this.Dispatcher.ReadResponse(cancellationToken, (uint)this.OutgoingIndex, conversationIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Invokes a method whose reply comes in several parts, and returns the parts.
        /// </summary>
        public async Task<Collection<object>> InvokeMultipartMethod(string name, object[] arguments, bool expectsReply, CancellationToken cancellationToken)
        {
            int conversationIndex = await this.Dispatcher.Invoke(this.OutgoingIndex, expectsReply, name, arguments, false, cancellationToken).ConfigureAwait(false);
            return await this.Dispatcher.ReadMultipartResponse(cancellationToken, (uint)this.OutgoingIndex, conversationIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the order in which objects are archived on this connection.
        /// </summary>
        protected NSKeyedArchiveOrder KeyedArchiveOrder => this.Dispatcher.KeyedArchiveOrder;

        /// <summary>
        /// Invokes a method and returns the value of its reply, as <typeparamref name="T"/>.
        /// </summary>
        protected async Task<T> Invoke<T>(string name, object[] arguments, CancellationToken cancellationToken)
        {
            return (T)await this.InvokeMethod(name, arguments, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Invokes a method without arguments and returns the value of its reply, as <typeparamref name="T"/>.
        /// </summary>
        protected Task<T> Invoke<T>(string name, CancellationToken cancellationToken) => this.Invoke<T>(name, Array.Empty<object>(), cancellationToken);

        /// <summary>
        /// Invokes a method and returns the value of its reply.
        /// </summary>
        protected Task<object> Invoke(string name, object[] arguments, CancellationToken cancellationToken) => this.Invoke<object>(name, arguments, cancellationToken);

        /// <summary>
        /// Acknowledges a method the remote end invoked.
        /// </summary>
        protected Task SendAcknowledgement(MethodInvokeRequestReceivedEventArgs request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return this.Dispatcher.Acknowledge(request.ChannelIndex, request.ConversationIndex, cancellationToken);
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
            this.Dispatcher.MethodInvokeRequestReceived -= this.OnMethodInvokeRequestReceived;
        }

        private int OutgoingIndex => this.InvertChannelIndex ? -this.ChannelIndex : this.ChannelIndex;

        private void OnMethodInvokeRequestReceived(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
            if (e.ChannelIndex == this.ChannelIndex || e.ChannelIndex == -this.ChannelIndex)
            {
                this.HandleMethodInvokeRequest(sender, e);
            }
        }
    }
}
