// Stand-in for NScrape (not served by NuGet here): the typed responses its web client returns.
// Written from the project's callers only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace NScrape
{
    /// <summary>
    /// The kind of a <see cref="WebResponse"/>.
    /// </summary>
    public enum WebResponseType
    {
        Html,
        Json,
        Xml,
        PropertyList,
        PlainText,
        Binary,
        Exception,
    }

    /// <summary>
    /// A response, typed by its content type.
    /// </summary>
    public abstract class WebResponse
    {
        protected WebResponse(bool success, Uri responseUrl, WebResponseType responseType, HttpResponseMessage message)
        {
            this.Success = success;
            this.ResponseUrl = responseUrl;
            this.ResponseType = responseType;
            this.Headers = new WebHeaderCollection();

            if (message != null)
            {
                this.StatusCode = message.StatusCode;
                var headers = message.Content == null ? message.Headers : message.Headers.Concat(message.Content.Headers);
                foreach (var header in headers)
                {
                    this.Headers.Add(header.Key, string.Join(",", header.Value));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the server answered with a success status.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets the URL that answered, after redirects.
        /// </summary>
        public Uri ResponseUrl { get; }

        /// <summary>
        /// Gets the kind of this response.
        /// </summary>
        public WebResponseType ResponseType { get; }

        /// <summary>
        /// Gets the status code, or 0 when no answer came.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets the response and content headers.
        /// </summary>
        public WebHeaderCollection Headers { get; }
    }

    /// <summary>
    /// A request that failed: no answer, or an answer with an error status.
    /// </summary>
    public class ExceptionWebResponse : WebResponse
    {
        public ExceptionWebResponse(Uri responseUrl, Exception exception, HttpResponseMessage message = null)
            : base(false, responseUrl, WebResponseType.Exception, message)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// Gets what went wrong.
        /// </summary>
        public Exception Exception { get; }
    }

    /// <summary>
    /// An HTML page.
    /// </summary>
    public class HtmlWebResponse : WebResponse
    {
        public HtmlWebResponse(Uri responseUrl, HttpResponseMessage message, string html)
            : base(true, responseUrl, WebResponseType.Html, message)
        {
            this.Html = html;
        }

        /// <summary>
        /// Gets the page text.
        /// </summary>
        public string Html { get; }

        /// <summary>
        /// Gets the page parsed.
        /// </summary>
        public HtmlDocument HtmlDocument
        {
            get
            {
                var document = new HtmlDocument();
                document.LoadHtml(this.Html);
                return document;
            }
        }
    }

    /// <summary>
    /// A JSON document.
    /// </summary>
    public class JsonWebResponse : WebResponse
    {
        public JsonWebResponse(Uri responseUrl, HttpResponseMessage message, string json)
            : base(true, responseUrl, WebResponseType.Json, message)
        {
            this.Json = json;
        }

        /// <summary>
        /// Gets the JSON text.
        /// </summary>
        public string Json { get; }
    }

    /// <summary>
    /// An XML document; one whose root is <c>plist</c> is a property list.
    /// </summary>
    public class XmlWebResponse : WebResponse
    {
        public XmlWebResponse(Uri responseUrl, HttpResponseMessage message, string xml)
            : this(responseUrl, message, xml, XmlWebResponse.Parse(xml))
        {
        }

        private XmlWebResponse(Uri responseUrl, HttpResponseMessage message, string xml, XDocument document)
            : base(true, responseUrl, document?.Root?.Name.LocalName == "plist" ? WebResponseType.PropertyList : WebResponseType.Xml, message)
        {
            this.Xml = xml;
            this.XDocument = document;
        }

        /// <summary>
        /// Gets the XML text.
        /// </summary>
        public string Xml { get; }

        /// <summary>
        /// Gets the document, or null if the text is not well-formed.
        /// </summary>
        public XDocument XDocument { get; }

        private static XDocument Parse(string xml)
        {
            try
            {
                // Property lists carry a DOCTYPE; it is read but never fetched.
                using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    return XDocument.Load(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Plain text, or an answer without a content type.
    /// </summary>
    public class PlainTextWebResponse : WebResponse
    {
        public PlainTextWebResponse(Uri responseUrl, HttpResponseMessage message, string plainText)
            : base(true, responseUrl, WebResponseType.PlainText, message)
        {
            this.PlainText = plainText;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string PlainText { get; }
    }

    /// <summary>
    /// Any other content, read as a stream. Dispose it to end the download.
    /// </summary>
    public class BinaryWebResponse : WebResponse, IDisposable
    {
        private readonly HttpResponseMessage message;

        public BinaryWebResponse(Uri responseUrl, HttpResponseMessage message)
            : base(true, responseUrl, WebResponseType.Binary, message)
        {
            this.message = message ?? throw new ArgumentNullException(nameof(message));
        }

        /// <summary>
        /// Gets the body as it arrives.
        /// </summary>
        public Stream GetResponseStream()
        {
            return this.message.Content.ReadAsStream();
        }

        public void Dispose()
        {
            this.message.Dispose();
        }
    }

    /// <summary>
    /// Checks the kind of a response.
    /// </summary>
    public static class WebResponseValidator
    {
        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> with <paramref name="message"/> unless
        /// <paramref name="response"/> is of <paramref name="expectedType"/>.
        /// </summary>
        public static void ValidateResponse(WebResponse response, WebResponseType expectedType, string message)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (response.ResponseType != expectedType)
            {
                throw new InvalidOperationException($"{message} (a {response.ResponseType} response came from {response.ResponseUrl}).", (response as ExceptionWebResponse)?.Exception);
            }
        }
    }
}
