/*
 * Runs the base conversion into an ErrorResult only when the query string has a "strict" key, with
 * any value; otherwise the exception is left to MVC's other handling.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace Dalrilor.WebDriver
{
    public class WebDriverExceptionOnDemandFilter : WebDriverExceptionFilter
    {
        public override void OnException(ExceptionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!context.HttpContext.Request.Query.ContainsKey("strict"))
            {
                return; // do nothing
            }

            base.OnException(context);
        }
    }
}
