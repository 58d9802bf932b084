using Microsoft.Extensions.Logging;
using Dalrilor.Devices.iOS;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Provides the methods to invoke an instrument, the underlying protocol used
    /// by XCTest, and which provides methods to do things like list running processes
    /// or take screenshots.
    /// </summary>
    public interface IDispatcher : IDisposable
    {
        /// <summary>
        /// Raised when the server calls a method on the client.
        /// </summary>
        event EventHandler<MethodInvokeRequestReceivedEventArgs> MethodInvokeRequestReceived;

        /// <summary>
        /// Raised when the server answers a request.
        /// </summary>
        event EventHandler<MethodResponseReceivedEventArgs> MethodResponseReceived;

        /// <summary>
        /// Gets or sets the conversation index used for requests. The conversion
        /// index is re-used between requests and increased every request.
        /// </summary>
        int ConversationIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the iOS version of the underlying device or simulator.
        /// </summary>
        AppleVersion iOSVersion
        {
            get;
        }

        /// <summary>
        /// Gets the XCode version used to build a given test executable.
        /// </summary>
        AppleVersion XcodeVersion
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the client should use push events to get notified of new messages on the server
        /// instead of running a loop which polls the server for updates.
        /// </summary>
        bool UseEvents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which serialization order to use when sending naryArchived NSObjects to the server.
        /// </summary>
        NSKeyedArchiveOrder KeyedArchiveOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether unprocessed messages should be stored for future retrieval.
        /// </summary>
        /// <remarks>
        /// Normally, when an unexpected message is received in response to a request, an exception is recorded. Unless a
        /// message is expected, all other messages are usually discarded.
        /// </remarks>
        bool TrackUnprocessedMessages { get; set; }

        /// <summary>
        /// Factory used to create loggers for this dispatcher.
        /// </summary>
        ILoggerFactory LoggerFactory
        {
            get;
        }

        /// <summary>
        /// Acknowledges a response received from the instrument server.
        /// </summary>
        /// <param name="channelIndex">
        /// The ID of the channel where the acknowledgement is to be sent.
        /// </param>
        /// <param name="conversationIndex">
        /// The value in the <see cref="DtxMessageHeader.ConversationIndex"/>
        /// that was received from the server.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Acknowledge(int channelIndex, int? conversationIndex, CancellationToken cancellationToken);

        /// <summary>
        /// A null conversation index is allowed for errors, as it is for Acknowledge.
        /// </summary>
        Task SendError(int channelIndex, int? conversationIndex, NSError error, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike SendError, a response needs a conversation index.
        /// </summary>
        Task SendResponse(int channelIndex, int conversationIndex, Claunia.PropertyList.NSObject result, CancellationToken cancellationToken);

        /// <summary>
        /// Invokes a method on the XCTest server.
        /// </summary>
        /// <param name="channelIndex">
        /// The ID of the channel on which to send the method call request.
        /// </param>
        /// <param name="expectsReply">
        /// <see langword="true" /> if the caller expects the XCTest server to respond to this
        /// test; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="name">
        /// The name of the method to invoke.
        /// </param>
        /// <param name="arguments">
        /// The arguments for the method call. The array can contain the following objects:
        /// <list type="bullet">
        /// <item><see cref="byte"/>[] for NSData.</item>
        /// <item><see cref="int"/> for NSInt32.</item>
        /// <item><see cref="long"/> for NSInt64.</item>
        /// <item><see cref="double"/> for float 64.</item>
        /// <item><see cref="string"/> for NSString.</item>
        /// <item><see cref="NSKeyedArchive"/> for objects serialized with <see cref="NSKeyedArchive.ArchiveObject(object?, bool)"/>.</item>
        /// </list>
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which represents the asynchronous operation.
        /// </returns>
        Task<int> Invoke(int channelIndex, bool expectsReply, string name, object[] arguments, bool reuseObjectIds, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the instrument server's response.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token to monitor for cancellation requests.
        /// </param>
        /// <param name="channel">
        /// The channel with the expected response.
        /// </param>
        /// <returns>
        /// A <see cref="Claunia.PropertyList.NSObject"/> which represents the instrument server's response.
        /// </returns>
        Task<object> ReadResponse(CancellationToken cancellationToken, uint channel, int conversationIndex);

        /// <summary>
        /// Collects a response that arrives in several parts on the given channel.
        /// </summary>
        Task<Collection<object>> ReadMultipartResponse(CancellationToken cancellationToken, uint channel, int conversationIndex);

        Task<DtxMessage> ReadMessage(uint channel, CancellationToken cancellationToken);

        /// <summary>
        /// Waits for the server to invoke the named method on the given channel.
        /// </summary>
        Task<MethodInvokeRequestReceivedEventArgs> ReadMethodInvokeRequest(CancellationToken cancellationToken, uint channel, string name);

        Task SendNoData5(int channelIndex, bool expectsReply, CancellationToken cancellationToken);
    }
}
