namespace Dalrilor.WebDriver.Controllers
{
    using Microsoft.AspNetCore.Mvc;
    using global::Dalrilor.Primitives;
    using global::Dalrilor.WebDriver.Interpreters;
    using global::Dalrilor.WebDriver.Models;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// A <see cref="WebDriverResponse" /> that returns an error response.
    /// </summary>
    public class ErrorResult : ObjectResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResult" /> class.
        /// </summary>
        public ErrorResult()
            : base(null)
        {
        }

        /// <summary>
        /// Gets or sets the ID of the session for which the WebDriverResponse is returned.
        /// </summary>
        public Guid? SessionId { get; set; }

        /// <summary>
        /// Gets or sets the status code of the WebDriver response. A status of zero always
        /// implies that the WebDriverResponse succeeded.
        /// </summary>
        public WebDriverError Status { get; set; }

        /// <summary>
        /// Gets or sets a human-readable error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the screenshot of the moment the error occurred.
        /// </summary>
        public byte[] Screenshot { get; set; }

        /// <summary>
        /// Gets or sets the error which occurred.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Executes the result operation of the action method asynchronously. This method is called by MVC to process the result
        /// of an action method.
        /// </summary>
        /// <param name="context">
        /// The context in which the result is executed. The context information includes information about the action that was
        /// executed and request information.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous execute operation.
        /// </returns>
        public override System.Threading.Tasks.Task ExecuteResultAsync(ActionContext context)
        {
            // The HTTP status is taken from the WebDriver error and set before serialization, so
            // the Status property decides what the client sees.
            this.StatusCode = (int)WebDriverStatusCodes.GetStatusCode(this.Status);

            // Value is filled in lazily here, so properties changed after construction are still
            // included in the body.
            this.Value = this.GetResponse();

            return base.ExecuteResultAsync(context);
        }

        internal static Collection<Models.StackFrame> GetStackTrace(StackTrace trace)
        {
            Collection<Models.StackFrame> stackTrace = new Collection<Models.StackFrame>();

            // A trace with no frames gives an empty collection and not null, so the response
            // always carries a list.
            if (trace == null || trace.GetFrames() == null)
            {
                return stackTrace;
            }

            foreach (System.Diagnostics.StackFrame frame in trace.GetFrames())
            {
                if (frame != null)
                {
                    // FileName and LineNumber are only present when symbol information is
                    // available; otherwise they are null and zero.
                    stackTrace.Add(new Models.StackFrame
                    {
                        ClassName = frame.GetMethod()?.DeclaringType?.FullName,
                        MethodName = frame.GetMethod()?.Name,
                        FileName = frame.GetFileName(),
                        LineNumber = frame.GetFileLineNumber(),
                    });
                }
            }

            return stackTrace;
        }

        internal WebDriverResponse GetResponse()
        {
            WebDriverResponse response = new WebDriverResponse();
            response.SessionId = this.SessionId;
            response.Status = this.Status;

            var errorResponse = new Error();
            errorResponse.ErrorString = WebDriverErrorStrings.GetErrorString(this.Status);

            if (this.Screenshot != null)
            {
                // Screenshot bytes are sent as Base64 so they fit in the JSON body.
                errorResponse.Screenshot = Convert.ToBase64String(this.Screenshot);
            }

            // An explicit ErrorMessage takes precedence over the exception message.
            if (this.ErrorMessage != null)
            {
                errorResponse.ErrorMessage = this.ErrorMessage;
            }
            else if (this.Exception != null)
            {
                errorResponse.ErrorMessage = this.Exception.Message;
            }

            if (this.Exception != null)
            {
                errorResponse.Class = this.Exception.GetType().FullName;
                // The trace is rebuilt from the exception, so it shows where the exception was
                // thrown and not where the result is produced.
                StackTrace trace = new StackTrace(this.Exception);
                errorResponse.StackTrace = GetStackTrace(trace);
            }

            response.Value = errorResponse;

            return response;
        }
    }
}
