namespace Dalrilor.WebDriver.Controllers
{
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Dalrilor.Primitives;
    using Dalrilor.WebDriver.Models;

    /// <summary>
    /// Implements part of the WebDriver specification, as described
    /// at https://github.com/SeleniumHQ/selenium/wiki/JsonWireProtocol.
    /// </summary>
    public class CatchAllController : Controller
    {
        /// <summary>
        /// In WebDriver, all requests that do not exist or that are unsupported
        /// yield an HTTP 404 response.
        /// </summary>
        /// <param name="path">
        /// The path
        /// </param>
        /// <returns>
        /// An <see cref="WebDriverResponse"/> object indicating the error that occurred.
        /// </returns>
        [Route("wd/hub/{*path}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult CatchInvalidRequest(string path)
        {
            // With a catch-all route an empty path may bind as null; this throws rather than
            // returning a WebDriver error.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // "session//" means the session ID segment is empty, so the reply is an
            // invalid-argument error instead of unknown command.
            if (path.StartsWith("session//"))
            {
                return this.BadRequest(new WebDriverResponse { Status = WebDriverError.InvalidArgument, Value = new Models.Error { ErrorString = "invalid argument", ErrorMessage = "You must specify a valid session ID." } });
            }

            // Any other unmatched wd/hub path gets 404 with an unknown-command WebDriver error in
            // the body.
            return this.NotFound(new WebDriverResponse { Status = WebDriverError.UnknownCommand, Value = new Models.Error { ErrorString = "unknown command", ErrorMessage = "The requested command is not supported by the Dalrilor WebDriver." } });
        }
    }
}
