using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// A client which can be used to communicate with the Android Test Server.
    /// </summary>
    internal class TestServerClient : TestServerClientBase, ITestServerClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestServerClient"/> class.
        /// </summary>
        public TestServerClient(EndPoint endPoint)
            : base(endPoint)
        {
        }

        /// <summary>
        /// Determines whether the Application Test Server is ready.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// <c>true</c> if the Application Test Server is ready; <c>false</c> otherwise.
        /// </returns>
        public override async Task<bool> IsReady(CancellationToken cancellationToken)
        {
            try
            {
                // The leading slash resolves the path from the host root, replacing any path in
                // BaseAddress. The status code is not checked; only the body decides the result.
                HttpResponseMessage response = await this.Client.GetAsync("/ready", cancellationToken).ConfigureAwait(false);
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                bool actualResult = false;
                // bool.TryParse ignores case and surrounding whitespace, so "True" and " true "
                // both count. Any other body, including an empty one, is logged and reported as
                // not ready.
                if (!bool.TryParse(result, out actualResult))
                {
                    OrchestratorEventSource.Instance.UnexpectedTestServerStatus(result);
                    return false;
                }

                return actualResult;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the Application is running.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the task.
        /// </param>
        /// <returns>
        /// <c>true</c> if the Application is running; <c>false</c> otherwise.
        /// </returns>
        public override async Task<bool> IsApplicationRunning(CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await this.Client.GetAsync("/application-running", cancellationToken).ConfigureAwait(false);
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Unlike IsReady, a body other than true or false raises FormatException to the
                // caller.
                return bool.Parse(result);
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        /// <summary>
        /// Launches the Application.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public override async Task StartApplication(CancellationToken cancellationToken)
        {
            // A separate client with no proxy and a fixed 60-second timeout. Its BaseAddress is
            // copied from the shared client.
            HttpClient client = new HttpClient(new HttpClientHandler()
            {
                UseProxy = false
            });
            client.BaseAddress = this.Client.BaseAddress;
            client.Timeout = TimeSpan.FromSeconds(60);

            // The request body is an empty JSON object, "{}".
            StringContent body = new StringContent(new JObject().ToString(), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await client.PostAsync("/start-application", body, cancellationToken).ConfigureAwait(false);

                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                StandardResponse result = null;

                try
                {
                    // The HTTP status is not checked. Errors are raised only by ThrowOnError on
                    // the parsed StandardResponse.
                    result = JsonConvert.DeserializeObject<StandardResponse>(content);
                }
                catch (Exception ex)
                {
                    throw new JsonException("Could not deserialize " + content, ex);
                }

                result.ThrowOnError();
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException($"The application failed to start within a timeout of {client.Timeout}");
            }
        }
    }
}
