using Microsoft.AspNetCore.Mvc;

namespace Dalrilor.WebDriver.Controllers
{
    /// <summary>
    /// Sets the largest multipart body an action accepts in a form upload (ASP.NET Core's default
    /// is 128 MB); a larger upload fails when the form is read.
    /// </summary>
    public class RequestFormMultipartBodyLengthLimitAttribute : RequestFormLimitsAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestFormMultipartBodyLengthLimitAttribute"/> class.
        /// </summary>
        /// <param name="multipartBodyLengthLimit">The largest multipart body, in bytes.</param>
        public RequestFormMultipartBodyLengthLimitAttribute(long multipartBodyLengthLimit)
        {
            this.MultipartBodyLengthLimit = multipartBodyLengthLimit;
        }
    }
}
