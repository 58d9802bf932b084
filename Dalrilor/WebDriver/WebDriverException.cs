using System;
using Dalrilor.Primitives;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// An error that the <see cref="WebDriverExceptionFilter"/> reports to the client with its own
    /// WebDriver status, instead of <see cref="WebDriverError.UnknownError"/>.
    /// </summary>
    [Serializable]
    public class WebDriverException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebDriverException"/> class, with the
        /// standard message of the error.
        /// </summary>
        public WebDriverException(WebDriverError errorCode)
            : this(errorCode, WebDriverErrorMessages.GetErrorMessage(errorCode))
        {
        }

        public WebDriverException(WebDriverError errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the WebDriver status reported to the client.
        /// </summary>
        public WebDriverError ErrorCode { get; }

        /// <summary>
        /// Gets or sets the session in which the error occurred; when set it takes precedence over
        /// the session of the request.
        /// </summary>
        public Guid? SessionId { get; set; }

        /// <summary>
        /// Gets or sets a screenshot taken when the error occurred.
        /// </summary>
        public byte[] Screenshot { get; set; }
    }
}
