/*
 * Maps WebDriverError values to fixed human-readable messages. The static constructor builds the
 * table once, and GetErrorMessage reads it, falling back to the unknown-error text for any value
 * not in the table. Mappings hands out the dictionary itself, so entries added or removed through
 * it change what GetErrorMessage returns for every caller.
 */
using System.Collections.Generic;
using Dalrilor.Primitives;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Provides standardized error messages for the various error types.
    /// </summary>
    internal static class WebDriverErrorMessages
    {
        /// <summary>
        /// Runs once, before the class is first used. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so listing an error twice makes type initialization fail, and every later
        /// use of the class then throws TypeInitializationException.
        /// </summary>
        static WebDriverErrorMessages()
        {
            Mappings = new Dictionary<WebDriverError, string>();
            // OK has an entry too, so asking for its message returns this success text rather than
            // the unknown-error fallback.
            Mappings.Add(WebDriverError.OK, "The command executed successfully.");
            Mappings.Add(WebDriverError.NoSuchDriverError, "A session is either terminated or not started");
            Mappings.Add(WebDriverError.NoSuchElementError, "An element could not be located on the page using the given search parameters.");
            Mappings.Add(WebDriverError.NoSuchFrameError, "A request to switch to a frame could not be satisfied because the frame could not be found.");
            Mappings.Add(WebDriverError.UnknownCommandError, "The requested resource could not be found, or a request was received using an HTTP method that is not supported by the mapped resource.");
            Mappings.Add(WebDriverError.StaleElementReferenceError, "An element command failed because the referenced element is no longer attached to the DOM.");
            Mappings.Add(WebDriverError.ElementNotVisibleError, "An element command could not be completed because the element is not visible on the page.");
            Mappings.Add(WebDriverError.InvalidElementStateError, "An element command could not be completed because the element is in an invalid state (e.g. attempting to click a disabled element).");
            // This entry must stay, because GetErrorMessage uses it as the fallback; without it,
            // the fallback lookup would throw KeyNotFoundException instead of returning a message.
            Mappings.Add(WebDriverError.UnknownError, "An unknown server-side error occurred while processing the command.");
            Mappings.Add(WebDriverError.ElementIsNotSelectableError, "An attempt was made to select an element that cannot be selected.");
            Mappings.Add(WebDriverError.JavaScriptError, "An error occurred while executing user supplied JavaScript.");
            Mappings.Add(WebDriverError.XPathLookupError, "An error occurred while searching for an element by XPath.");
            Mappings.Add(WebDriverError.Timeout, "An operation did not complete before its timeout expired.");
            Mappings.Add(WebDriverError.NoSuchWindowError, "A request to switch to a different window could not be satisfied because the window could not be found.");
            Mappings.Add(WebDriverError.InvalidCookieDomainError, "An illegal attempt was made to set a cookie under a different domain than the current page.");
            Mappings.Add(WebDriverError.UnableToSetCookieError, "A request to set a cookie's value could not be satisfied.");
            Mappings.Add(WebDriverError.UnexpectedAlertOpen, "A modal dialog was open, blocking this operation");
            // NoSuchAlertError further down has this exact text, so the message alone does not
            // tell these two errors apart.
            Mappings.Add(WebDriverError.NoAlertOpenError, "An attempt was made to operate on a modal dialog when one was not open.");
            Mappings.Add(WebDriverError.ScriptTimeout, "A script did not complete before its timeout expired.");
            Mappings.Add(WebDriverError.InvalidElementCoordinates, "The coordinates provided to an interactions operation are invalid.");
            Mappings.Add(WebDriverError.IMENotAvailable, "IME was not available.");
            Mappings.Add(WebDriverError.IMEEngineActivationFailed, "An IME engine could not be started.");
            Mappings.Add(WebDriverError.InvalidSelector, "Argument was an invalid selector (e.g. XPath/CSS).");
            Mappings.Add(WebDriverError.SessionNotCreatedException, "A new session could not be created.");
            Mappings.Add(WebDriverError.MoveTargetOutOfBounds, "Target provided for a move action is out of bounds.");
            Mappings.Add(WebDriverError.InvalidArgument, "The arguments passed to a command are either invalid or malformed.");
            Mappings.Add(WebDriverError.InvalidSessionIdError, "The given session id is not in the list of active sessions.");
            Mappings.Add(WebDriverError.NoSuchAlertError, "An attempt was made to operate on a modal dialog when one was not open.");
            Mappings.Add(WebDriverError.ScreenshotError, "A screen capture was impossible.");
            Mappings.Add(WebDriverError.UnknownMethodError, "The requested command matched a known URL but did not match an method for that URL.");
            Mappings.Add(WebDriverError.UnsupportedOperationError, "The requested operation is not supported");
        }

        /// <summary>
        /// Gets the mappings between <see cref="WebDriverError"/> and <see cref="string"/>.
        /// </summary>
        public static Dictionary<WebDriverError, string> Mappings { get; }

        /// <summary>
        /// Gets the error message corresponding to the specified <see cref="WebDriverError"/>.
        /// </summary>
        /// <param name="error">The error</param>
        /// <returns>The error message.</returns>
        public static string GetErrorMessage(WebDriverError error)
        {
            // Checking the key first means a value that is not in the table, such as an integer
            // cast to WebDriverError that was never added, goes to the fallback rather than making
            // the indexer throw.
            if (Mappings.ContainsKey(error))
            {
                return Mappings[error];
            }

            // Example: for an error with no entry, the caller gets "An unknown server-side error
            // occurred while processing the command."
            return Mappings[WebDriverError.UnknownError];
        }
    }
}
