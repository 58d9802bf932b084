using System;
using Microsoft.AspNetCore.Mvc.Filters;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.State;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Looks up the session named by the <c>sessionId</c> route value and hands it to the
    /// <see cref="WebDriverController"/>. An unknown session answers
    /// <see cref="WebDriverError.InvalidSessionId"/>, and the action does not run.
    /// </summary>
    public class RequiresValidSessionFilterAttribute : ActionFilterAttribute
    {
        private readonly ISessionFactory sessionFactory;

        public RequiresValidSessionFilterAttribute(ISessionFactory sessionFactory)
        {
            if (sessionFactory == null)
            {
                throw new ArgumentNullException(nameof(sessionFactory));
            }

            this.sessionFactory = sessionFactory;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var sessionIdString = context.RouteData.Values["sessionId"] as string;
            Guid sessionId;
            Session session = null;

            if (!Guid.TryParse(sessionIdString, out sessionId) || !this.sessionFactory.Sessions.TryGetValue(sessionId, out session))
            {
                var result = new ErrorResult()
                {
                    Status = WebDriverError.InvalidSessionId,
                    ErrorMessage = $"The session '{sessionIdString}' does not exist.",
                };
                // Filled now: WebDriverResponseActionFilter, around this filter, wraps a result
                // whose value is no WebDriverResponse as success.
                result.Value = result.GetResponse();
                context.Result = result;
                return;
            }

            ((WebDriverController)context.Controller).Session = session;
            this.OnSessionFound(context, session);
        }

        /// <summary>
        /// Called once the session is known and set on the controller.
        /// </summary>
        protected virtual void OnSessionFound(ActionExecutingContext context, Session session)
        {
        }
    }
}
