/*
 * Maps WebDriverError values to the lowercase, space-separated error codes used in web driver
 * responses, such as "no such element". A static constructor fills one shared table on first use
 * of the class, and GetErrorString reads it, falling back to the "unknown error" text for any
 * value not in the table.
 */
namespace Dalrilor.WebDriver.Interpreters
{
    using Primitives;
    using System.Collections.Generic;

    public static class WebDriverErrorStrings
    {
        static WebDriverErrorStrings()
        {
            // Add throws on a repeated key, so listing the same WebDriverError twice here would
            // make the static constructor fail and leave the class unusable.
            Mappings = new Dictionary<WebDriverError, string>();
            Mappings.Add(WebDriverError.ElementNotSelectable, "element not selectable");
            Mappings.Add(WebDriverError.ElementNotVisible, "element not visible");
            Mappings.Add(WebDriverError.InvalidArgument, "invalid argument");
            Mappings.Add(WebDriverError.InvalidCookieDomain, "invalid cookie domain");
            Mappings.Add(WebDriverError.InvalidElementCoordinates, "invalid element coordinates");
            Mappings.Add(WebDriverError.InvalidElementState, "invalid element state");
            Mappings.Add(WebDriverError.InvalidSelector, "invalid selector");
            Mappings.Add(WebDriverError.InvalidSessionId, "invalid session id");
            Mappings.Add(WebDriverError.JavaScriptError, "javascript error");
            Mappings.Add(WebDriverError.MoveTargetOutOfBounds, "move target out of bounds");
            Mappings.Add(WebDriverError.NoSuchAlert, "no such alert");
            Mappings.Add(WebDriverError.NoSuchElement, "no such element");
            Mappings.Add(WebDriverError.NoSuchFrame, "no such frame");
            Mappings.Add(WebDriverError.NoSuchWindow, "no such window");
            Mappings.Add(WebDriverError.ScriptTimeout, "script timeout");
            Mappings.Add(WebDriverError.SessionNotCreated, "session not created");
            Mappings.Add(WebDriverError.StaleElementReference, "stale element reference");
            Mappings.Add(WebDriverError.Timeout, "timeout");
            Mappings.Add(WebDriverError.UnableToSetCookie, "unable to set cookie");
            Mappings.Add(WebDriverError.UnableToCaptureScreen, "unable to capture screen");
            Mappings.Add(WebDriverError.UnexpectedAlertOpen, "unexpected alert open");
            Mappings.Add(WebDriverError.UnknownCommand, "unknown command");
            Mappings.Add(WebDriverError.UnknownError, "unknown error");
            Mappings.Add(WebDriverError.UnknownMethod, "unknown method");
            Mappings.Add(WebDriverError.UnsupportedOperation, "unsupported operation");
        }

        /// <summary>
        /// There is no setter, but callers can still change the dictionary's contents, and any such
        /// change alters what GetErrorString returns for every caller.
        /// </summary>
        public static Dictionary<WebDriverError, string> Mappings { get; }

        /// <summary>
        /// For example, NoSuchFrame yields "no such frame", while an enum value with no entry
        /// yields "unknown error"; that fallback needs the UnknownError entry to stay in Mappings.
        /// </summary>
        public static string GetErrorString(WebDriverError error)
        {
            if (Mappings.ContainsKey(error))
            {
                return Mappings[error];
            }

            return Mappings[WebDriverError.UnknownError];
        }
    }
}
