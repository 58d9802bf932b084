/*
 * Sends Frank requests over HTTP and turns the JSON replies into typed responses. Each request is
 * serialized, posted to its UrlPrefix through an ICommunication, and retried under a RetryPolicy.
 * The reply type is found at run time from the request's ResponseType via its FromJson method.
 * Dialect decides the body format: raw JSON for Frank, or a form field named "json" for Calabash,
 * the default set by both constructors.
 */
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using Newtonsoft.Json;
using Dalrilor.Runtime;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// Provides access to the Frank protocol over HTTP.
    /// </summary>
    internal class FranklyHttpDriver : IFranklyDriver
    {
        public FranklyHttpDriver(EndPoint endpoint)
        {
            AutomationEventSource.Instance.Initialize(nameof(FranklyHttpDriver), $"endpoint: {endpoint}");

            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            // Builds the HTTP channel from the endpoint; the other constructor accepts any
            // ICommunication in its place.
            this.Communication = new HttpCommunication(endpoint);
            this.Dialect = Dialect.Calabash;
        }

        public FranklyHttpDriver(ICommunication communication)
        {
            AutomationEventSource.Instance.Initialize(nameof(FranklyHttpDriver), $"communication type: {communication?.GetType()}");

            if (communication == null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            this.Communication = communication;
            this.Dialect = Dialect.Calabash;
        }

        public Dialect Dialect { get; set; }

        public ICommunication Communication { get; protected set; }

        public Task<FranklyResponse> ExecuteAsync(FranklyRequest request, CancellationToken cancellationToken)
        {
           // Uses RetryPolicies.Default when the caller gives no policy.
           return this.ExecuteAsync(request, cancellationToken, RetryPolicies.Default);
        }

        public async Task<FranklyResponse> ExecuteAsync(FranklyRequest request, CancellationToken cancellationToken, RetryPolicy retryPolicy)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (retryPolicy == null)
            {
                throw new ArgumentNullException(nameof(retryPolicy));
            }

            // A request must name its response type, because the reply is parsed through that
            // type's FromJson method.
            if (request.ResponseType == null)
            {
                throw new ArgumentOutOfRangeException(nameof(request));
            }

            // Looked up by name through reflection, so a response type without a public FromJson
            // method is rejected before any request is sent.
            MethodInfo getJsonMethod = request.ResponseType.GetTypeInfo().GetMethod(nameof(FranklyResponse.FromJson));

            if (getJsonMethod == null)
            {
                throw new ArgumentOutOfRangeException(nameof(request));
            }

            AutomationEventSource.Instance.SendFranklyRequest(this.Communication.ToString(), request.UrlPrefix, request.ToJson());

            string responseJson = null;

            try
            {
                // Content is built inside the retried delegate, so every attempt posts its own
                // HttpContent.
                responseJson = await retryPolicy.ExecuteAsync<string>(
                   async () =>
                   {
                       HttpContent content = this.GetHttpContent(request);
                       var httpResponse = await this.Communication.PostAsync(request.UrlPrefix, content, cancellationToken).ConfigureAwait(false);
                       return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                   },
                   cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure that remains after retries is logged with the URL prefix and then
                // rethrown with its original stack.
                AutomationEventSource.Instance.ReceiveFranklyError(this.Communication.ToString(), request.UrlPrefix, ex.ToString());
                throw;
            }

            // Invoked with no target object, so FromJson is called as a static method; "as" turns
            // a result that is not a FranklyResponse into null.
            var response = getJsonMethod.Invoke(null, new object[] { responseJson }) as FranklyResponse;

            if (response != null)
            {
                // Only a parsed response is logged; a null result is returned to the caller
                // without logging.
                AutomationEventSource.Instance.ReceiveFranklyResponse(this.Communication.ToString(), request.UrlPrefix, responseJson);
            }

            return response;
        }

        private HttpContent GetHttpContent(FranklyRequest request)
        {
            HttpContent content;

            // Frank posts the JSON as the body; Calabash wraps it in a form-urlencoded field named
            // "json"; any other dialect throws NotSupportedException.
            switch (this.Dialect)
            {
                case Dialect.Frank:
                        content = new StringContent(request.ToJson());
                        break;
                case Dialect.Calabash:
                        content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("json", request.ToJson()) });
                        break;
                default:
                    throw new NotSupportedException();
            }

            return content;
        }
    }
}
