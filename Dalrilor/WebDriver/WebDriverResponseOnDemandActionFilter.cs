/*
 * Runs the base response wrapping only when the query string has a "strict" key, so other requests
 * keep whatever result their action returned.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace Dalrilor.WebDriver
{
    public class WebDriverResponseOnDemandActionFilter : WebDriverResponseActionFilter
    {
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!context.HttpContext.Request.Query.ContainsKey("strict"))
            {
                return; // do nothing
            }

            base.OnActionExecuted(context);
        }
    }
}
