// Stand-in for NScrape (not served by NuGet here): the requests its web client sends. Written from
// the project's callers only.
using System;
using System.Net;

namespace NScrape
{
    /// <summary>
    /// A request for <see cref="IWebClient.SendRequest(WebRequest)"/>.
    /// </summary>
    public abstract class WebRequest
    {
        protected WebRequest(Uri destination)
        {
            this.Destination = destination ?? throw new ArgumentNullException(nameof(destination));
        }

        /// <summary>
        /// Gets the URL the request goes to.
        /// </summary>
        public Uri Destination { get; }

        /// <summary>
        /// Gets the extra headers sent with the request.
        /// </summary>
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
    }

    /// <summary>
    /// A GET request.
    /// </summary>
    public class GetWebRequest : WebRequest
    {
        public GetWebRequest(Uri destination)
            : base(destination)
        {
        }
    }

    /// <summary>
    /// A POST request with a body.
    /// </summary>
    public class PostWebRequest : WebRequest
    {
        public PostWebRequest(Uri destination, string requestData)
            : base(destination)
        {
            this.RequestData = requestData ?? string.Empty;
        }

        /// <summary>
        /// Gets the body.
        /// </summary>
        public string RequestData { get; }

        /// <summary>
        /// Gets or sets the content type of the body; null sends the body without one.
        /// </summary>
        public string ContentType { get; set; } = "application/x-www-form-urlencoded";
    }
}
