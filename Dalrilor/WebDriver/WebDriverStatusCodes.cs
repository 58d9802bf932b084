/*
 * Maps a WebDriverError to the HTTP status code sent with it. The table is built once in the
 * static constructor, and GetStatusCode looks an error up there. Any value without an entry, such
 * as Success, falls back to 500 Internal Server Error. Mappings is a publicly reachable
 * Dictionary, so entries added or changed by callers affect every later lookup.
 */
using Dalrilor.Primitives;
using System.Collections.Generic;
using System.Net;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Contains helper methods to convert from Dalrilor's internal status codes
    /// to HTTP status codes.
    /// </summary>
    public static class WebDriverStatusCodes
    {
        static WebDriverStatusCodes()
        {
            // Dictionary.Add throws on a duplicate key, so listing an error twice here would fail
            // the type initializer and make every use of this class throw
            // TypeInitializationException.
            Mappings = new Dictionary<WebDriverError, HttpStatusCode>();

            Mappings.Add(WebDriverError.ElementNotSelectable, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.ElementNotVisible, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.InvalidArgument, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.InvalidCookieDomain, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.InvalidCoordinates, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.InvalidElementState, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.InvalidSelector, HttpStatusCode.BadRequest);
            // Errors about something that cannot be found, such as a session id, an element or a
            // command, map to 404 Not Found.
            Mappings.Add(WebDriverError.InvalidSessionId, HttpStatusCode.NotFound);
            Mappings.Add(WebDriverError.JavascriptError, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.MoveTargetOutOfBounds, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.NoSuchAlert, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.NoSuchElement, HttpStatusCode.NotFound);
            Mappings.Add(WebDriverError.NoSuchFrame, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.NoSuchWindow, HttpStatusCode.BadRequest);
            // Both timeout kinds map to 408 Request Timeout.
            Mappings.Add(WebDriverError.ScriptTimeout, HttpStatusCode.RequestTimeout);
            Mappings.Add(WebDriverError.SessionNotCreated, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.StaleElementReference, HttpStatusCode.BadRequest);
            Mappings.Add(WebDriverError.Timeout, HttpStatusCode.RequestTimeout);
            Mappings.Add(WebDriverError.UnableToSetCookie, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.UnableToCaptureScreen, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.UnexpectedAlertOpen, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.UnknownCommand, HttpStatusCode.NotFound);
            Mappings.Add(WebDriverError.UnknownError, HttpStatusCode.InternalServerError);
            Mappings.Add(WebDriverError.UnknownMethod, HttpStatusCode.MethodNotAllowed);
            Mappings.Add(WebDriverError.UnsupportedOperation, HttpStatusCode.InternalServerError);
        }

        public static Dictionary<WebDriverError, HttpStatusCode> Mappings { get; }

        public static HttpStatusCode GetStatusCode(WebDriverError error)
        {
            // For example, UnknownMethod returns 405 MethodNotAllowed, while an error with no
            // entry takes the else branch and returns 500.
            if (WebDriverStatusCodes.Mappings.ContainsKey(error))
            {
                return WebDriverStatusCodes.Mappings[error];
            }
            else
            {
                return HttpStatusCode.InternalServerError;
            }
        }
    }
}
