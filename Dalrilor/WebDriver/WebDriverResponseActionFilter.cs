/*
 * Wraps the result of a finished action in a WebDriverResponse with Success status and returns it
 * as HTTP 200. The session id comes from the controller when it is a WebDriverController that has
 * a session.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Controllers;
using System;

namespace Dalrilor.WebDriver
{
    public class WebDriverResponseActionFilter : IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
        }

        public virtual void OnActionExecuted(ActionExecutedContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var result = context.Result as ObjectResult;
            // A result that already is a WebDriverResponse passes through untouched, so it is not
            // wrapped twice.
            if (result?.Value is WebDriverResponse)
            {
                return;
            }

            var response = new WebDriverResponse();
            var controller = context.Controller as WebDriverController;

            // A result that is not an ObjectResult, such as a plain status result, ends up with a
            // null Value inside the 200 envelope.
            if (result != null)
            {
                if (result.Value != null)
                {
                    response.Value = result.Value;
                }
            }

            response.Status = WebDriverError.Success;
            response.SessionId = controller?.Session?.Id;

            IActionResult overrideResult = new OkObjectResult(response);

            context.Result = overrideResult;
        }
    }
}
