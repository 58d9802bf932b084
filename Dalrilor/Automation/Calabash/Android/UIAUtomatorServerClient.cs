using Dalrilor.Common;
using Dalrilor.Runtime;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// A client which can be used to communicate with the UIAutomator server.
    /// </summary>
    internal class UIAutomatorServerClient : TestServerClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIAutomatorServerClient"/> class.
        /// </summary>
        /// <param name="endPoint">
        /// The end point at which the server listens.
        /// </param>
        public UIAutomatorServerClient(EndPoint endPoint)
            : base(endPoint)
        {
            // The trailing slash matters: "status" then resolves to /wd/hub/status. Without the
            // slash it would resolve to /wd/status.
            this.Client.BaseAddress = new Uri($"http://{endPoint.GetHost()}:{endPoint.GetPort()}/wd/hub/");
        }

        public override async Task<bool> IsReady(CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await this.Client.GetAsync("status", cancellationToken).ConfigureAwait(false);
                // Only HTTP 200 counts as ready, and the body is never read. Cancellation and
                // timeouts propagate, because only HttpRequestException is caught.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
