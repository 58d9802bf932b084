namespace Dalrilor.Primitives
{
    /// <summary>
    /// The status of a WebDriver command, sent as the "status" of a response and read from the
    /// responses of the on-device agents. The values are those of the JSON wire protocol; the
    /// errors it has no number for (<see cref="InvalidSessionId"/>, <see cref="NoSuchAlert"/>,
    /// <see cref="UnknownMethod"/>, <see cref="UnsupportedOperation"/>) take numbers from 100 up.
    /// The W3C names and the older "...Error" names of one error share its value.
    /// </summary>
    public enum WebDriverError
    {
        /// <summary>
        /// The command succeeded.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The same as <see cref="Success"/>.
        /// </summary>
        OK = Success,

        /// <summary>
        /// A session is either terminated or not started.
        /// </summary>
        NoSuchDriverError = 6,

        /// <summary>
        /// No element matched the search.
        /// </summary>
        NoSuchElement = 7,

        /// <summary>
        /// The same as <see cref="NoSuchElement"/>.
        /// </summary>
        NoSuchElementError = NoSuchElement,

        /// <summary>
        /// The frame to switch to could not be found.
        /// </summary>
        NoSuchFrame = 8,

        /// <summary>
        /// The same as <see cref="NoSuchFrame"/>.
        /// </summary>
        NoSuchFrameError = NoSuchFrame,

        /// <summary>
        /// The command is not known.
        /// </summary>
        UnknownCommand = 9,

        /// <summary>
        /// The same as <see cref="UnknownCommand"/>.
        /// </summary>
        UnknownCommandError = UnknownCommand,

        /// <summary>
        /// The element is no longer attached to the page.
        /// </summary>
        StaleElementReference = 10,

        /// <summary>
        /// The same as <see cref="StaleElementReference"/>.
        /// </summary>
        StaleElementReferenceError = StaleElementReference,

        /// <summary>
        /// The element is not visible.
        /// </summary>
        ElementNotVisible = 11,

        /// <summary>
        /// The same as <see cref="ElementNotVisible"/>.
        /// </summary>
        ElementNotVisibleError = ElementNotVisible,

        /// <summary>
        /// The element is in a state that does not allow the command.
        /// </summary>
        InvalidElementState = 12,

        /// <summary>
        /// The same as <see cref="InvalidElementState"/>.
        /// </summary>
        InvalidElementStateError = InvalidElementState,

        /// <summary>
        /// An unknown error occurred on the server.
        /// </summary>
        UnknownError = 13,

        /// <summary>
        /// The element cannot be selected.
        /// </summary>
        ElementNotSelectable = 15,

        /// <summary>
        /// The same as <see cref="ElementNotSelectable"/>.
        /// </summary>
        ElementIsNotSelectableError = ElementNotSelectable,

        /// <summary>
        /// A script raised an error.
        /// </summary>
        JavaScriptError = 17,

        /// <summary>
        /// The same as <see cref="JavaScriptError"/>.
        /// </summary>
        JavascriptError = JavaScriptError,

        /// <summary>
        /// An XPath search failed.
        /// </summary>
        XPathLookupError = 19,

        /// <summary>
        /// An operation did not complete in time.
        /// </summary>
        Timeout = 21,

        /// <summary>
        /// The window to switch to could not be found.
        /// </summary>
        NoSuchWindow = 23,

        /// <summary>
        /// The same as <see cref="NoSuchWindow"/>.
        /// </summary>
        NoSuchWindowError = NoSuchWindow,

        /// <summary>
        /// A cookie was set for another domain than the page's.
        /// </summary>
        InvalidCookieDomain = 24,

        /// <summary>
        /// The same as <see cref="InvalidCookieDomain"/>.
        /// </summary>
        InvalidCookieDomainError = InvalidCookieDomain,

        /// <summary>
        /// A cookie could not be set.
        /// </summary>
        UnableToSetCookie = 25,

        /// <summary>
        /// The same as <see cref="UnableToSetCookie"/>.
        /// </summary>
        UnableToSetCookieError = UnableToSetCookie,

        /// <summary>
        /// A modal dialog blocks the command.
        /// </summary>
        UnexpectedAlertOpen = 26,

        /// <summary>
        /// No modal dialog is open.
        /// </summary>
        NoAlertOpenError = 27,

        /// <summary>
        /// A script did not complete in time.
        /// </summary>
        ScriptTimeout = 28,

        /// <summary>
        /// The coordinates given are not valid.
        /// </summary>
        InvalidElementCoordinates = 29,

        /// <summary>
        /// The same as <see cref="InvalidElementCoordinates"/>.
        /// </summary>
        InvalidCoordinates = InvalidElementCoordinates,

        /// <summary>
        /// The input method engine is not available.
        /// </summary>
        IMENotAvailable = 30,

        /// <summary>
        /// An input method engine could not be started.
        /// </summary>
        IMEEngineActivationFailed = 31,

        /// <summary>
        /// The selector is not valid.
        /// </summary>
        InvalidSelector = 32,

        /// <summary>
        /// A session could not be created.
        /// </summary>
        SessionNotCreated = 33,

        /// <summary>
        /// The same as <see cref="SessionNotCreated"/>.
        /// </summary>
        SessionNotCreatedException = SessionNotCreated,

        /// <summary>
        /// The target of a move lies outside the screen.
        /// </summary>
        MoveTargetOutOfBounds = 34,

        /// <summary>
        /// An argument of the command is missing or not valid.
        /// </summary>
        InvalidArgument = 61,

        /// <summary>
        /// A screenshot could not be taken.
        /// </summary>
        UnableToCaptureScreen = 63,

        /// <summary>
        /// The same as <see cref="UnableToCaptureScreen"/>.
        /// </summary>
        ScreenshotError = UnableToCaptureScreen,

        /// <summary>
        /// The session id is not that of an active session.
        /// </summary>
        InvalidSessionId = 100,

        /// <summary>
        /// The same as <see cref="InvalidSessionId"/>.
        /// </summary>
        InvalidSessionIdError = InvalidSessionId,

        /// <summary>
        /// The modal dialog to act on could not be found.
        /// </summary>
        NoSuchAlert = 101,

        /// <summary>
        /// The same as <see cref="NoSuchAlert"/>.
        /// </summary>
        NoSuchAlertError = NoSuchAlert,

        /// <summary>
        /// The command is known, but not for this HTTP method.
        /// </summary>
        UnknownMethod = 102,

        /// <summary>
        /// The same as <see cref="UnknownMethod"/>.
        /// </summary>
        UnknownMethodError = UnknownMethod,

        /// <summary>
        /// The command is not supported.
        /// </summary>
        UnsupportedOperation = 103,

        /// <summary>
        /// The same as <see cref="UnsupportedOperation"/>.
        /// </summary>
        UnsupportedOperationError = UnsupportedOperation,
    }
}
