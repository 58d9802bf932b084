using MasterDevs.ChromeDevTools;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx;
using AsyncManualResetEvent = Nito.AsyncEx.AsyncManualResetEvent;
using Dalrilor.Common;
using Dalrilor.Common.IO;
using Dalrilor.Primitives;
using Dalrilor.Runtime.WebKit;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WebSocket4Net;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Represents a <see cref="WebKit"/> debugging session on Android.
    /// </summary>
    public class AndroidDebuggerSession : DebuggerSessionBase
    {
        /// <summary>
        /// The end point of the WebKit debugging server.
        /// </summary>
        private readonly EndPoint endPoint;

        /// <summary>
        /// The <see cref="IHttpClient"/> which is used to send HTTP requets
        /// to the WebKit device.
        /// </summary>
        private readonly IHttpClient httpClient;

        /// <summary>
        /// The URL of the web socket to which this client should connect.
        /// </summary>
        private string url;

        /// <summary>
        /// The <see cref="WebSocket"/> to which this client is connected.
        /// </summary>
        private WebSocket webSocket;

        /// <summary>
        /// The current WebKit session ID.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// A lock ensuring only one thread can access the web socket at the same time.
        /// </summary>
        private readonly SemaphoreSlim webSocketLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Represents the event that a web socket has been successfully opened.
        /// </summary>
        private readonly AsyncManualResetEvent openEvent = new AsyncManualResetEvent(false);

        /// <summary>
        /// If a request has been made, this member stores the <see cref="EventWaitHandle"/> to
        /// singal that the request has been completed.
        /// </summary>
        private readonly ConcurrentDictionary<long, AsyncManualResetEvent> requestWaitHandles = new ConcurrentDictionary<long, AsyncManualResetEvent>();

        /// <summary>
        /// If a request has been made, this member stores the <see cref="EventWaitHandle"/> to
        /// singal that the response has been received.
        /// </summary>
        private readonly ConcurrentDictionary<long, ICommandResponse> responses = new ConcurrentDictionary<long, ICommandResponse>();

        /// <summary>
        /// Defines the timeout to open the web socket and send individual commands
        /// to the browser.
        /// </summary>
        private readonly TimeSpan timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidDebuggerSession"/> class.
        /// </summary>
        /// <param name="endPoint">
        /// The end point of the WebKit debugging server
        /// </param>
        public AndroidDebuggerSession(EndPoint endPoint)
            : this(endPoint, new HttpClientWrapper())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidDebuggerSession"/> class.
        /// </summary>
        /// <param name="endPoint">
        /// The end point of the WebKit debugging server.
        /// </param>
        /// <param name="httpClient">
        /// A <see cref="IHttpClient"/> which is used to send http requests to the
        /// WebKit device.
        /// </param>
        public AndroidDebuggerSession(EndPoint endPoint, IHttpClient httpClient)
            : base("Chrome")
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient));
            }

            this.endPoint = endPoint;
            this.httpClient = httpClient;
            this.httpClient.BaseAddress = new Uri($"http://{this.endPoint.GetHost()}:{this.endPoint.GetPort()}/");
        }

        /// <summary>
        /// Gets the URL of the WebKit device.
        /// </summary>
        public Uri BaseAddress => this.httpClient.BaseAddress;

        /// <summary>
        /// Gets a value indicating whether the session is connected to the WebKit device.
        /// </summary>
        public override bool Connected
        {
            get
            {
                // Only the Open state counts as connected; a socket that is Connecting, Closing or
                // Closed reports false.
                return this.webSocket != null && this.webSocket.State == WebSocketState.Open;
            }

            protected set
            {
                // The connected state is always derived from the web socket, so it cannot be
                // assigned.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets the IDs of the visible WebKit sessions.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which returns the IDs of the visible sessions.
        /// </returns>
        public override async Task<string[]> GetSessions()
        {
            var sessions = new List<string>();
            // The list already excludes pages that report themselves as not visible. Its order is
            // the server's order, which is what index-based selection in SelectSession relies on.
            foreach (WebKitSession session in await this.GetWebKitSessions().ConfigureAwait(false))
            {
                sessions.Add(session.Id);
            }

            return sessions.ToArray();
        }

        /// <summary>
        /// Initializes the connection with the debugger session.
        /// </summary>
        /// <param name="cancellationToken">
        /// A CancellationToken that can be used to cancel the connection request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronus operation.
        /// </returns>
        public override async Task Connect(CancellationToken cancellationToken)
        {
            await this.Connect(null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initializes the connection with the debugger session.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session to which to connect.
        /// </param>
        /// <param name="cancellationToken">
        /// A CancellationToken that can be used to cancel the connection request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronus operation.
        /// </returns>
        public override async Task Connect(string sessionId, CancellationToken cancellationToken)
        {
            // Ensure that we have a connection with the session
            var version = await this.GetWebKitDebuggerVersion().ConfigureAwait(false);
            var allSessions = await this.GetWebKitSessions().ConfigureAwait(false);

            // Throws InvalidOperationException when no visible page exists or when the id matches
            // nothing.
            WebKitSession session = this.SelectSession(allSessions, sessionId);

            // Both fields must be set before EnsureInit, because Init opens the socket at
            // this.url.
            this.url = session.WebSocketDebuggerUrl;
            this.sessionId = session.Id;

            // A socket is only created or reopened when none exists or the current one is Closed.
            await this.EnsureInit(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the current session.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation. The task can be cancelled by the user.
        /// </returns>
        public override async Task CloseSession()
        {
            // If the session is still active, close the session
            var allSessions = await this.GetWebKitSessions().ConfigureAwait(false);
            // Single throws when no visible page has the current id, for example when the page has
            // gone, was hidden, or Connect was never called.
            WebKitSession session = allSessions.Where(s => s.Id == this.sessionId).Single();
            // The page is closed through the HTTP endpoint rather than the web socket. The
            // response of this request is not inspected.
            await this.httpClient.GetAsync($"json/close/{session.Id}", System.Threading.CancellationToken.None).ConfigureAwait(false);

            // Also dispose of the current connection
            this.Dispose();
        }

        /// <summary>
        /// Receives an asynchronous event from the WebKit device.
        /// </summary>
        /// <typeparam name="T">
        /// The type of event to receive.
        /// </typeparam>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel an asynchronous operation
        /// which is in progress.
        /// </param>
        public override Task<Event<T>> ReadEventAsync<T>(CancellationToken cancellationToken)
        {
            // Incoming events are not read through this call; the message handlers pass them to
            // HandleEvent instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closes the connection with the device and disposes of any resources.
        /// </summary>
        public override void Dispose()
        {
            // A second call finds the socket null and does nothing.
            if (this.webSocket != null)
            {
                if (this.webSocket.State == WebSocketState.Open)
                {
                    this.webSocket.Close();
                }

                this.webSocket.Dispose();
                this.httpClient.Dispose();
                // Clearing the field makes Connected false and lets a later Init create a new
                // socket.
                this.webSocket = null;
            }
        }

        /// <summary>
        /// Called when a message was received over the web socket.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// The message which was received.
        /// </param>
        internal void OnWebSocketMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Text frames are checked as a command response first and then as an event, so a
            // message that parses as a response is never handled as an event.
            AndroidDebuggerSessionEventSource.Instance.TextDataReceived(this.url, e.Message);

            // Check if the user is waiting for a response.
            if (this.TryGetCommandResponse(e.Message, out ICommandResponse response))
            {
                this.HandleResponse(response);
                return;
            }

            if (this.TryGetEvent(e.Message, out IEvent eventInfo))
            {
                this.HandleEvent(eventInfo);
                return;
            }

            // A text message that is neither a response nor an event is only logged; the handler
            // returns normally.
            AndroidDebuggerSessionEventSource.Instance.UnprocessedMessage(this.url, e.Message);
        }

        /// <summary>
        /// Gets the list of current WebKit sessions.
        /// </summary>
        /// <returns>
        /// A list of <see cref="WebKitSession"/> instances, describing the available sessions.
        /// </returns>
        internal async Task<WebKitSession[]> GetWebKitSessions()
        {
            // The page list is fetched fresh on every call and filtered with IsVisible.
            return JsonConvert.DeserializeObject<WebKitSession[]>(await this.httpClient.GetStringAsync("json").ConfigureAwait(false))
                .Where(s => IsVisible(s)).ToArray();
        }

        /// <summary>
        /// Picks a page for a caller-supplied id. A null id takes the first page. An exact id match
        /// wins over an index, and a number is only used as an index when no id matches. For
        /// example, with ids "5" and "7", "5" selects "5", "1" selects "7", and "2" throws.
        /// </summary>
        internal WebKitSession SelectSession(WebKitSession[] allSessions, string sessionId)
        {
            // If there are no visible WebViews available, there is no way to return anything.
            if (allSessions.Length == 0)
            {
                throw new InvalidOperationException("There are no WebKitSessions available.");
            }

            WebKitSession session = null;

            if (sessionId == null)
            {
                session = allSessions.First();
            }
            else
            {
                // If the user passes a string, the string could either be a session ID (such as 1 or a process name)
                IEnumerable<WebKitSession> sessions = allSessions.Where(s => s.Id == sessionId);

                // The parse happens up front, but the index is only consulted when no page has
                // this exact id.
                bool isNumeric = int.TryParse(sessionId, out int index);

                if (sessions.Any())
                {
                    // When ids are duplicated, the earliest page in the list wins.
                    session = sessions.First();
                }
                else if (isNumeric && index < allSessions.Length)
                {
                    // Could not find the process by name, try an index
                    session = allSessions[index];
                }
                else
                {
                    // We couldn't find the process by its index or name.
                    throw new InvalidOperationException($"Could not find session {sessionId}");
                }
            }

            return session;
        }

        /// <summary>
        /// Gets the version of the WebKit debugger which is used on the device.
        /// </summary>
        /// <returns>
        /// A <see cref="WebKitDebuggerVersion"/> which describes the WebKit debugger version on the device.
        /// </returns>
        protected async Task<WebKitDebuggerVersion> GetWebKitDebuggerVersion()
        {
            // An HTTP failure here aborts Connect before the page list is requested.
            return JsonConvert.DeserializeObject<WebKitDebuggerVersion>(await this.httpClient.GetStringAsync("json/version").ConfigureAwait(false));
        }

        protected override Task EnsureConnected(CancellationToken cancellationToken)
        {
            // Once Connect has chosen a page, reconnecting only needs the stored url; before that,
            // the base class decides.
            if (this.sessionId != null && this.url != null)
            {
                return this.EnsureInit(cancellationToken);
            }
            else
            {
                return base.EnsureConnected(cancellationToken);
            }
        }

        /// <summary>
        /// Sends one command and waits for the reply with the same id. Throws TimeoutException
        /// after 60 seconds without a reply.
        /// </summary>
        protected override async Task<ICommandResponse> SendCommandAsync(Command command, CancellationToken cancellationToken)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Null members are left out of the JSON instead of being sent as null.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new MessageContractResolver(),
                NullValueHandling = NullValueHandling.Ignore
            };

            var requestString = JsonConvert.SerializeObject(command, settings);
            var requestResetEvent = new AsyncManualResetEvent();
            // The wait handle is registered before the socket is opened and the command is sent,
            // so a reply arriving immediately finds it in HandleResponse. A reused id replaces the
            // earlier handle.
            this.requestWaitHandles.AddOrUpdate(command.Id, requestResetEvent, (id, r) => requestResetEvent);

            // ensure the web socket is open
            await this.EnsureInit(cancellationToken).ConfigureAwait(false);

            // send the request
            AndroidDebuggerSessionEventSource.Instance.SendCommand(this.url, command.Id, command.Method, requestString);
            this.webSocket.Send(requestString);

            var responseWait = requestResetEvent.WaitAsync();
            // This delay is not tied to cancellationToken, so only the 60-second timeout ends the
            // wait for a reply.
            var timeoutWait = Task.Delay(this.timeout);

            await Task.WhenAny(responseWait, timeoutWait).ConfigureAwait(false);

            if (!responseWait.IsCompleted)
            {
                AndroidDebuggerSessionEventSource.Instance.SendCommandTimeout(this.url, command.Id, command.Method);
                throw new TimeoutException("A timeout occurred while waiting for a server response");
            }

            await responseWait.ConfigureAwait(false);

            ICommandResponse response = null;
            // HandleResponse stores the response before it signals, so the response is present
            // once the wait completes. Both entries are removed so finished ids do not pile up.
            this.responses.TryRemove(command.Id, out response);
            this.requestWaitHandles.TryRemove(command.Id, out requestResetEvent);

            return response;
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="WebKitSession"/> is visible to the user.
        /// </summary>
        /// <param name="session">
        /// The <see cref="WebKitSession"/> to check.
        /// </param>
        /// <returns>
        /// <value>true</value> if the session is visible; otherwise, <value>false</value>.
        /// </returns>
        private static bool IsVisible(WebKitSession session)
        {
            // The description is a JSON string nested inside the page entry. A page without a
            // description counts as visible.
            if (session.Description == null)
            {
                return true;
            }

            // Invalid JSON here throws, which fails the whole page listing.
            var sessionDescription = JsonConvert.DeserializeObject<SessionDescription>(session.Description);

            if (sessionDescription != null)
            {
                // Only an explicit "visible": false hides a page; if the flag is missing, the page
                // counts as visible.
                if (sessionDescription.Visible.HasValue)
                {
                    return sessionDescription.Visible.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Ensures that the web socket is initialized.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can cancel the web socket request.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents an asynchronous event.
        /// </returns>
        private async Task EnsureInit(CancellationToken cancellationToken)
        {
            // The wait is outside the try so that a cancelled wait never releases a slot it did
            // not take. The lock lets only one caller open the socket; others wait and then see it
            // no longer Closed.
            await this.webSocketLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                if (this.webSocket == null || this.webSocket.State == WebSocketState.Closed)
                {
                    await this.Init(cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                this.webSocketLock.Release();
            }
        }

        /// <summary>
        /// Initializes the web socket.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents an asynchronous event.
        /// </returns>
        private async Task Init(CancellationToken cancellationToken)
        {
            // Reset before Open so that a Set left over from an earlier opening does not satisfy
            // this wait.
            this.openEvent.Reset();

            if (this.webSocket == null)
            {
                AndroidDebuggerSessionEventSource.Instance.InitializingWebSocket(this.url);
                // Handlers are attached only when the socket is created. A reopened socket keeps
                // them, so attaching them again would run each handler twice.
                this.webSocket = new WebSocket(this.url);

                this.webSocket.Opened += this.OnWebSocketOpened;
                this.webSocket.MessageReceived += this.OnWebSocketMessageReceived;
                this.webSocket.Error += this.OnWebSocketError;
                this.webSocket.Closed += this.OnWebSocketClosed;
                this.webSocket.DataReceived += this.OnWebSocketDataReceived;
                // No keep-alive pings are sent. A socket that the remote side has closed is
                // reopened by the next EnsureInit.
                this.webSocket.EnableAutoSendPing = false;
            }
            else
            {
                // If the web socket was timed out by the remote server, we need to reopen it
                // https://stackoverflow.com/questions/31856943/c-sharp-websocket-connection-timeout-when-debugging-react-native
                AndroidDebuggerSessionEventSource.Instance.ReopeningWebSocket(this.url);
            }

            // Open returns before the connection is up; OnWebSocketOpened signals openEvent once
            // it is.
            this.webSocket.Open();

            var openWait = this.openEvent.WaitAsync();
            // Cancelling the token completes this delay early, leaving openWait unfinished, so
            // cancellation surfaces as a TimeoutException.
            var timeoutWait = Task.Delay(this.timeout, cancellationToken);

            await Task.WhenAny(openWait, timeoutWait).ConfigureAwait(false);

            if (!openWait.IsCompleted)
            {
                AndroidDebuggerSessionEventSource.Instance.OpenTimeout(this.url);
                throw new TimeoutException("A timeout occurred while the web socket was initializing.");
            }

            await openWait.ConfigureAwait(false);
        }

        /// <summary>
        /// Handles the response of a command which was sent to the device.
        /// </summary>
        /// <param name="response">
        /// The response to the command.
        /// </param>
        private void HandleResponse(ICommandResponse response)
        {
            // A null response is ignored.
            if (response == null)
            {
                return;
            }

            if (this.requestWaitHandles.TryGetValue(response.Id, out AsyncManualResetEvent resetEvent))
            {
                // The response is stored before Set so that the waiter in SendCommandAsync finds
                // it when it wakes.
                this.responses.AddOrUpdate(response.Id, (id) => response, (key, value) => response);
                resetEvent.Set();
            }
            else if (this.requestWaitHandles.Count == 1)
            {
                // A reply whose id matches no pending request is given to the single pending
                // request; with none or several pending, it is dropped.
                long id = this.requestWaitHandles.Keys.First();
                this.requestWaitHandles.TryGetValue(id, out resetEvent);
                this.responses.AddOrUpdate(id, (id) => response, (key, value) => response);
                resetEvent.Set();
            }
        }

        /// <summary>
        /// Called when data was received over the web socket.
        /// </summary>
        /// <param name="sender">
        /// The web socket which recevied the message.
        /// </param>
        /// <param name="e">
        /// The message which was received.
        /// </param>
        private void OnWebSocketDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Binary frames go through the same response-then-event checks as text frames.
            AndroidDebuggerSessionEventSource.Instance.BinaryDataReceived(this.url);

            // Check if the user is waiting for a response.
            if (this.TryGetCommandResponse(e.Data, out ICommandResponse response))
            {
                this.HandleResponse(response);
                return;
            }

            if (this.TryGetEvent(e.Data, out IEvent eventInfo))
            {
                this.HandleEvent(eventInfo);
                return;
            }

            AndroidDebuggerSessionEventSource.Instance.UnprocessedMessage(this.url, e.Data.ToString());
            // Binary data that is neither a response nor an event throws from the event handler
            // after being logged.
            throw new Exception("Don't know what to do with response: " + e.Data?.ToString());
        }

        /// <summary>
        /// Called when the web socket is closed.
        /// </summary>
        /// <param name="sender">
        /// The web socket which received the message.
        /// </param>
        /// <param name="e">
        /// The message which was recevied.
        /// </param>
        private void OnWebSocketClosed(object sender, EventArgs e)
        {
            // Closing is only logged here; the next EnsureInit reopens a Closed socket.
            AndroidDebuggerSessionEventSource.Instance.WebSocketClosed(this.url);
        }

        /// <summary>
        /// Called when the web socket encountered an error.
        /// </summary>
        /// <param name="sender">
        /// The web socket which received the message.
        /// </param>
        /// <param name="e">
        /// The message which was recevied.
        /// </param>
        private void OnWebSocketError(object sender, ErrorEventArgs e)
        {
            AndroidDebuggerSessionEventSource.Instance.WebSocketError(this.url, e.Exception.Message);
            // The socket's exception is rethrown from the event handler after logging.
            throw e.Exception;
        }

        /// <summary>
        /// Called when the web socket was opened.
        /// </summary>
        /// <param name="sender">
        /// The web socket which received the message.
        /// </param>
        /// <param name="e">
        /// The message which was recevied.
        /// </param>
        private void OnWebSocketOpened(object sender, EventArgs e)
        {
            // Completes the wait in Init.
            this.openEvent.Set();
        }
    }
}
