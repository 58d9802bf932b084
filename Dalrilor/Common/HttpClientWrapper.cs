using Dalrilor.Primitives;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides a method that can be used to execute an HTTP request. Used for testing.
    /// </summary>
    public class HttpClientWrapper : Dalrilor.Primitives.IHttpClient, IDisposable
    {
        /// <summary>
        /// Every HttpClient built here shares messageHandler and is created with disposeHandler
        /// false. Only Dispose on this wrapper releases the handler.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly HttpMessageHandler messageHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClientWrapper"/> class.
        /// </summary>
        public HttpClientWrapper()
        {
            // With UseProxy false, requests go straight to the host and ignore system proxy
            // settings.
            this.messageHandler = new SocketsHttpHandler()
            {
                UseProxy = false
            };

            this.httpClient = this.CreateClient();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClientWrapper"/> class.
        /// </summary>
        /// <param name="messageHandler">The HttpMessageHandler responsible for processing the HTTP response messages.</param>
        public HttpClientWrapper(HttpMessageHandler messageHandler)
        {
            // A handler passed in is owned from here on: Dispose disposes it along with the
            // client.
            this.messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));
            this.httpClient = this.CreateClient();
        }

        /// <summary>
        /// Gets or sets the number of milliseconds to wait before the request times out.
        /// </summary>
        public TimeSpan Timeout
        {
            get => this.httpClient.Timeout;
            // HttpClient throws InvalidOperationException when Timeout or BaseAddress is changed
            // after its first request, so set both before sending.
            set => this.httpClient.Timeout = value;
        }

        /// <summary>
        /// Gets or sets the base address of Uniform Resource Identifier (URI) of the Internet resource used when sending requests.
        /// </summary>
        public Uri BaseAddress
        {
            get => this.httpClient.BaseAddress;
            set => this.httpClient.BaseAddress = value;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.httpClient.Dispose();
            this.messageHandler.Dispose();
        }

        /// <inheritdoc/>
        public Task<string> GetStringAsync(string requestUri)
        {
            return this.httpClient.GetStringAsync(requestUri);
        }

        /// <inheritdoc/>
        public Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
        {
            return this.httpClient.GetAsync(requestUri, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            return this.httpClient.GetAsync(requestUri, completionOption, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return this.httpClient.PostAsync(requestUri, content, cancellationToken);
        }

        /// <inheritdoc/>
        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // A separate client gives this call its own timeout without touching the shared
            // client, whose Timeout can no longer change once it has sent a request.
            using (HttpClient client = this.CreateClient())
            {
                // The base address is copied so that a relative requestUri resolves the same way
                // as on the shared client.
                client.BaseAddress = this.BaseAddress;
                client.Timeout = timeout;
                // The await stays inside the using block so that the client is not disposed before
                // the response arrives.
                return await client.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            }
        }

        private HttpClient CreateClient()
        {
            return new HttpClient(this.messageHandler, false);
        }
    }
}
