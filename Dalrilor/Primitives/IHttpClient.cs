using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// Sends HTTP requests to one base address; lets the test-server clients be driven without a network in tests.
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        /// <summary>
        /// Gets or sets the time to wait before a request times out.
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// Gets or sets the address that relative request URIs are resolved against.
        /// </summary>
        Uri BaseAddress { get; set; }

        /// <summary>
        /// Sends a GET request and returns the body as a string.
        /// </summary>
        Task<string> GetStringAsync(string requestUri);

        /// <summary>
        /// Sends a GET request.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a GET request that completes as <paramref name="completionOption"/> says.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a POST request.
        /// </summary>
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a POST request that times out after <paramref name="timeout"/>.
        /// </summary>
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, TimeSpan timeout, CancellationToken cancellationToken);
    }
}
