using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// A client which checks whether the device agent (the XCUITest-hosted WebDriver server) accepts
    /// commands.
    /// </summary>
    internal class WebDriverAgentClient : TestServerClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebDriverAgentClient"/> class.
        /// </summary>
        /// <param name="endPoint">The end point at which the agent listens on the host.</param>
        /// <param name="client">The HTTP client to use, with its base address set; or <see langword="null"/>
        /// to talk to <paramref name="endPoint"/> with a client of its own.</param>
        public WebDriverAgentClient(IPEndPoint endPoint, IHttpClient client)
            : base(client ?? CreateClient(endPoint))
        {
        }

        /// <inheritdoc/>
        public override async Task<bool> IsReady(CancellationToken cancellationToken)
        {
            try
            {
                // The agent answers its status route once its HTTP server runs.
                using (HttpResponseMessage response = await this.Client.GetAsync("status", cancellationToken).ConfigureAwait(false))
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        private static IHttpClient CreateClient(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            return new HttpClientWrapper()
            {
                Timeout = Timeouts.TestServerRequestTimeout,
                BaseAddress = new Uri($"http://{endPoint.Address}:{endPoint.Port}/"),
            };
        }
    }
}
