namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Represents an interface that allows logging of commands and responses
    /// to the QA, debug or trace logfile.
    /// </summary>
    public interface IWebDriverLogger
    {
        /// <summary>
        /// Record a request.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="url">
        /// The URL.
        /// </param>
        /// <param name="payload">
        /// The payload.
        /// </param>
        void Request(string method, string url, string payload);

        /// <summary>
        /// Record a successful response.
        /// </summary>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="url">
        /// The URL.
        /// </param>
        /// <param name="response">
        /// The response.
        /// </param>
        void Response(string method, string url, string response);
    }
}
