/*
 * Turns an exception thrown by an MVC action into an ErrorResult that becomes the response,
 * choosing the error status by exception type. The session id comes from the "sessionId" route
 * value when it parses as a Guid, and a WebDriverException that carries its own session id
 * replaces it. When an ITestLogger is registered and a session id is known, the exception is also
 * reported to that logger.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.Logger;
using System;

namespace Dalrilor.WebDriver
{
    public class WebDriverExceptionFilter : IExceptionFilter
    {
        public virtual void OnException(ExceptionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // A missing key or a non-string value gives null, which TryParse rejects, so
            // requestSessionId stays null.
            var sessionIdString = context.RouteData.Values.ContainsKey("sessionId") ? (context.RouteData.Values["sessionId"] as string) : null;

            Guid sessionId;
            Guid? requestSessionId = null;
            if (Guid.TryParse(sessionIdString, out sessionId))
            {
                requestSessionId = sessionId;
            }

            Exception exception = context.Exception;

            ErrorResult jsonErrorResult;
            // A WebDriverException keeps its own error code and screenshot, while the other
            // branches use InvalidArgument or UnknownError.
            if (exception is WebDriverException)
            {
                WebDriverException webDriverException = exception as WebDriverException;
                if (webDriverException.SessionId.HasValue)
                {
                    requestSessionId = webDriverException.SessionId;
                }

                jsonErrorResult = new ErrorResult()
                {
                    ErrorMessage = webDriverException.Message,
                    Screenshot = webDriverException.Screenshot,
                    Status = webDriverException.ErrorCode,
                    SessionId = webDriverException.SessionId.HasValue ? webDriverException.SessionId : requestSessionId
                };
            }
            else if (exception is InvalidOperationException || exception is ArgumentException)
            {
                // InvalidOperationException is thrown when you try to click a button that's not visible anymore
                // ArgumentException is thrown when you provide an invalid origin
                jsonErrorResult = new ErrorResult()
                {
                    ErrorMessage = exception.Message,
                    Exception = exception,
                    Screenshot = null,
                    Status = WebDriverError.InvalidArgument,
                    SessionId = requestSessionId
                };
            }
            else if (exception is AggregateException)
            {
                // Only the first inner exception is reported, and its message and object replace
                // the wrapper's.
                jsonErrorResult = new ErrorResult()
                {
                    ErrorMessage = exception.InnerException.Message,
                    Exception = exception.InnerException,
                    Screenshot = null,
                    Status = WebDriverError.UnknownError, // Generic unable to execute the request status code.
                    SessionId = requestSessionId
                };
            }
            else
            {
                // Unlike the two branches above, this one leaves Screenshot at its default.
                jsonErrorResult = new ErrorResult()
                {
                    ErrorMessage = exception.Message,
                    Exception = exception,
                    Status = WebDriverError.UnknownError, // Generic unable to execute the request status code.
                    SessionId = requestSessionId
                };
            }

            // Resolved per request; when no logger is registered or no session id is known, the
            // exception is only turned into a response.
            var testLogger = context?.HttpContext?.RequestServices?.GetService(typeof(ITestLogger)) as ITestLogger;
            if (testLogger != null && requestSessionId.HasValue)
            {
                testLogger.SessionRuntimeException(requestSessionId.Value, exception);
            }

            // Assigning Result is enough for MVC to treat the exception as handled and send this
            // result instead.
            context.Result = jsonErrorResult;
        }
    }
}
