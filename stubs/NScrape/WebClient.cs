// Stand-in for NScrape (not served by NuGet here): the web client that keeps cookies, follows
// redirects and types each answer. Written from the project's callers only, on HttpClient.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace NScrape
{
    /// <summary>
    /// Sends requests within one cookie session.
    /// </summary>
    public interface IWebClient
    {
        /// <summary>
        /// Raised with each typed response before it is returned.
        /// </summary>
        event EventHandler<ProcessingResponseEventArgs> ProcessingResponse;

        /// <summary>
        /// Sends a GET request.
        /// </summary>
        WebResponse SendRequest(Uri destination);

        /// <summary>
        /// Sends a POST request with <paramref name="requestData"/> as a form-encoded body.
        /// </summary>
        WebResponse SendRequest(Uri destination, string requestData);

        /// <summary>
        /// Sends <paramref name="request"/>.
        /// </summary>
        WebResponse SendRequest(WebRequest request);
    }

    /// <summary>
    /// Event data of <see cref="IWebClient.ProcessingResponse"/>.
    /// </summary>
    public class ProcessingResponseEventArgs : EventArgs
    {
        public ProcessingResponseEventArgs(WebResponse response)
        {
            this.Response = response;
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        public WebResponse Response { get; }
    }

    /// <summary>
    /// An <see cref="IWebClient"/> over <see cref="HttpClient"/>, with its own cookie container.
    /// Redirects are followed here, so each hop goes through <see cref="HostMap"/>.
    /// </summary>
    public class WebClient : IWebClient, IDisposable
    {
        private const int MaxRedirects = 20;

        private readonly HttpClient httpClient;

        public WebClient()
        {
            var handler = new SocketsHttpHandler()
            {
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.All,
                CookieContainer = new CookieContainer(),
                UseCookies = true,
            };

            this.httpClient = new HttpClient(handler);
        }

        /// <inheritdoc/>
        public event EventHandler<ProcessingResponseEventArgs> ProcessingResponse;

        /// <summary>
        /// Gets the hosts whose requests go elsewhere, such as a stand-in on this machine: host name
        /// (matched without case) to the URL whose scheme, host and port replace the original ones.
        /// Path and query are kept, and the URLs the caller sees (<see cref="WebResponse.ResponseUrl"/>,
        /// redirects) keep the original host. Filled at start from the <c>NSCRAPE_HOST_MAP</c>
        /// environment variable, <c>host=url</c> pairs separated by <c>;</c>.
        /// </summary>
        public static IDictionary<string, Uri> HostMap { get; } = WebClient.ReadHostMap(Environment.GetEnvironmentVariable("NSCRAPE_HOST_MAP"));

        /// <inheritdoc/>
        public WebResponse SendRequest(Uri destination)
        {
            return this.SendRequest(new GetWebRequest(destination));
        }

        /// <inheritdoc/>
        public WebResponse SendRequest(Uri destination, string requestData)
        {
            return this.SendRequest(new PostWebRequest(destination, requestData));
        }

        /// <inheritdoc/>
        public WebResponse SendRequest(WebRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var url = request.Destination;
            var post = request as PostWebRequest;

            for (int redirects = 0; ; redirects++)
            {
                var target = WebClient.MapHost(url);
                HttpResponseMessage message;

                using (var requestMessage = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, target))
                {
                    foreach (string name in request.Headers.AllKeys)
                    {
                        requestMessage.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                    }

                    if (post != null)
                    {
                        requestMessage.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(post.RequestData));
                        if (post.ContentType != null)
                        {
                            requestMessage.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(post.ContentType);
                        }
                    }

                    try
                    {
                        message = this.httpClient.Send(requestMessage, HttpCompletionOption.ResponseHeadersRead);
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is System.IO.IOException)
                    {
                        return this.OnProcessingResponse(new ExceptionWebResponse(url, ex));
                    }
                }

                var location = message.Headers.Location;
                if (location == null || (int)message.StatusCode < 300 || (int)message.StatusCode > 399 || message.StatusCode == HttpStatusCode.NotModified)
                {
                    return this.OnProcessingResponse(WebResponseFactory.Create(url, message));
                }

                message.Dispose();

                if (redirects == WebClient.MaxRedirects)
                {
                    return this.OnProcessingResponse(new ExceptionWebResponse(url, new HttpRequestException($"More than {WebClient.MaxRedirects} redirects from {request.Destination}.")));
                }

                // A redirect back to the server that answered stands for the host asked for.
                var next = location.IsAbsoluteUri ? location : new Uri(target, location);
                if (string.Equals(next.Authority, target.Authority, StringComparison.OrdinalIgnoreCase) && next.Scheme == target.Scheme)
                {
                    next = new UriBuilder(next) { Scheme = url.Scheme, Host = url.Host, Port = url.Port }.Uri;
                }

                // 307 and 308 repeat the request as it was; the others continue with a GET.
                if (message.StatusCode != HttpStatusCode.TemporaryRedirect && message.StatusCode != HttpStatusCode.PermanentRedirect)
                {
                    post = null;
                }

                url = next;
            }
        }

        public void Dispose()
        {
            this.httpClient.Dispose();
        }

        private static Uri MapHost(Uri url)
        {
            if (!WebClient.HostMap.TryGetValue(url.Host, out Uri replacement))
            {
                return url;
            }

            return new UriBuilder(url) { Scheme = replacement.Scheme, Host = replacement.Host, Port = replacement.Port }.Uri;
        }

        private static IDictionary<string, Uri> ReadHostMap(string setting)
        {
            var map = new ConcurrentDictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

            foreach (var pair in (setting ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = pair.Split('=', 2, StringSplitOptions.TrimEntries);
                if (parts.Length != 2 || !Uri.TryCreate(parts[1], UriKind.Absolute, out Uri replacement))
                {
                    throw new FormatException($"NSCRAPE_HOST_MAP: '{pair}' is not host=url.");
                }

                map[parts[0]] = replacement;
            }

            return map;
        }

        private WebResponse OnProcessingResponse(WebResponse response)
        {
            this.ProcessingResponse?.Invoke(this, new ProcessingResponseEventArgs(response));
            return response;
        }
    }
}
