// Stand-in for NScrape (not served by NuGet here): turns an HTTP answer into a typed response by its
// content type. Written from the project's callers only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace NScrape
{
    /// <summary>
    /// Builds a typed response from a successful answer.
    /// </summary>
    /// <param name="responseUrl">
    /// The URL that answered.
    /// </param>
    /// <param name="message">
    /// The answer; the response owns it from here on.
    /// </param>
    public delegate WebResponse WebResponseCreator(Uri responseUrl, HttpResponseMessage message);

    /// <summary>
    /// Maps content types to typed responses. Content types not in the table give a
    /// <see cref="BinaryWebResponse"/>.
    /// </summary>
    public static class WebResponseFactory
    {
        /// <summary>
        /// Gets the table of content types (matched without case) and the response each gives. The
        /// table is shared by the whole process.
        /// </summary>
        public static IDictionary<string, WebResponseCreator> SupportedContentTypes { get; } = new ConcurrentDictionary<string, WebResponseCreator>(
            new Dictionary<string, WebResponseCreator>()
            {
                { "text/html", CreateHtmlResponse },
                { "application/xhtml+xml", CreateHtmlResponse },
                { "application/json", CreateJsonResponse },
                { "text/json", CreateJsonResponse },
                { "text/javascript", CreateJsonResponse },
                { "application/xml", CreateXmlResponse },
                { "text/xml", CreateXmlResponse },
                { "text/plain", CreatePlainTextResponse },
            },
            StringComparer.OrdinalIgnoreCase);

        public static WebResponse CreateHtmlResponse(Uri responseUrl, HttpResponseMessage message)
        {
            return ReadText(message, text => new HtmlWebResponse(responseUrl, message, text));
        }

        public static WebResponse CreateJsonResponse(Uri responseUrl, HttpResponseMessage message)
        {
            return ReadText(message, text => new JsonWebResponse(responseUrl, message, text));
        }

        public static WebResponse CreateXmlResponse(Uri responseUrl, HttpResponseMessage message)
        {
            return ReadText(message, text => new XmlWebResponse(responseUrl, message, text));
        }

        public static WebResponse CreatePlainTextResponse(Uri responseUrl, HttpResponseMessage message)
        {
            return ReadText(message, text => new PlainTextWebResponse(responseUrl, message, text));
        }

        public static WebResponse CreateBinaryResponse(Uri responseUrl, HttpResponseMessage message)
        {
            return new BinaryWebResponse(responseUrl, message);
        }

        /// <summary>
        /// Types the answer to a request for <paramref name="responseUrl"/>: an error status gives an
        /// <see cref="ExceptionWebResponse"/>, a body without a content type plain text.
        /// </summary>
        internal static WebResponse Create(Uri responseUrl, HttpResponseMessage message)
        {
            if (!message.IsSuccessStatusCode)
            {
                var exception = new HttpRequestException($"{responseUrl} answered {(int)message.StatusCode} {message.ReasonPhrase}.", null, message.StatusCode);
                var response = new ExceptionWebResponse(responseUrl, exception, message);
                message.Dispose();
                return response;
            }

            string mediaType = message.Content?.Headers.ContentType?.MediaType;
            if (mediaType == null)
            {
                return CreatePlainTextResponse(responseUrl, message);
            }

            if (!SupportedContentTypes.TryGetValue(mediaType, out WebResponseCreator creator))
            {
                creator = CreateBinaryResponse;
            }

            return creator(responseUrl, message);
        }

        /// <summary>
        /// Reads the whole body in its charset (UTF-8 if none or unknown), builds the response from
        /// it and releases the answer.
        /// </summary>
        private static WebResponse ReadText(HttpResponseMessage message, Func<string, WebResponse> create)
        {
            using (message)
            {
                if (message.Content == null)
                {
                    return create(string.Empty);
                }

                Encoding encoding = Encoding.UTF8;
                string charset = message.Content.Headers.ContentType?.CharSet?.Trim('"');
                if (!string.IsNullOrEmpty(charset))
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(charset);
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                using (var reader = new StreamReader(message.Content.ReadAsStream(), encoding))
                {
                    return create(reader.ReadToEnd());
                }
            }
        }
    }
}
