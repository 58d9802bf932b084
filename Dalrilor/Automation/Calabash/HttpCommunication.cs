using Dalrilor.Common;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// Allows the client to communicate with the device over HTTP.
    /// </summary>
    public class HttpCommunication : HttpClient, ICommunication
    {
        /// <summary>
        /// The proxy is turned off so requests go straight to the device endpoint.
        /// </summary>
        public HttpCommunication(EndPoint endpoint)
            : base(new HttpClientHandler { UseProxy = false })
        {
            this.BaseAddress = new System.Uri(string.Format("http://{0}:{1}/", endpoint.GetHost(), endpoint.GetPort()));
        }

        /// <summary>
        /// Returns the base address, so logs show which device endpoint the client is talking to.
        /// </summary>
        public override string ToString()
        {
            return base.BaseAddress.ToString();
        }

        /// <summary>
        /// Sends a POST request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">
        /// The Uri the request is sent to.
        /// </param>
        /// <param name="content">
        /// The <see cref="HttpContent"/> that is submitted as part of the request.
        /// </param>
        /// <param name="cancellationToken">A cancellation token to cancel operation.</param>
        /// <returns>A task that returns <see cref="HttpResponseMessage"/>.</returns>
        Task<HttpResponseMessage> ICommunication.PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            // Explicit interface members cannot be called through 'this', so this call binds to
            // the inherited HttpClient overload and does not recurse.
            return this.PostAsync(requestUri, content, cancellationToken);
        }

        /// <summary>
        /// Sends a GET request to the specified Uri and returns the content as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">
        /// The Uri the request is sent to.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> containing the content.
        /// </returns>
        Task<string> ICommunication.GetStringAsync(string requestUri)
        {
            // Forwards to the HttpClient method of the same name, as PostAsync does above.
            return this.GetStringAsync(requestUri);
        }

        /// <summary>
        /// Sends a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">
        /// The Uri the request is sent to.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token to cancel operation.
        /// </param>
        /// <returns>
        /// A task that returns <see cref="HttpResponseMessage"/>.
        /// </returns>
        Task<HttpResponseMessage> ICommunication.GetAsync(string requestUri, CancellationToken cancellationToken)
        {
            return this.GetAsync(requestUri, cancellationToken);
        }
    }
}
