using Microsoft.AspNetCore.Mvc.Filters;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.State;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Like <see cref="RequiresValidSessionFilterAttribute"/>, and the session must also be
    /// running: a session that is still being created or deployed, or that has stopped, answers
    /// <see cref="WebDriverError.SessionNotCreated"/>.
    /// </summary>
    public class RequiresRunningSessionFilterAttribute : RequiresValidSessionFilterAttribute
    {
        public RequiresRunningSessionFilterAttribute(ISessionFactory sessionFactory)
            : base(sessionFactory)
        {
        }

        protected override void OnSessionFound(ActionExecutingContext context, Session session)
        {
            if (session.Status != SessionStatus.Running)
            {
                var result = new ErrorResult()
                {
                    SessionId = session.Id,
                    Status = WebDriverError.SessionNotCreated,
                    ErrorMessage = $"The session '{session.Id}' is not running; its status is {session.Status}.",
                };
                result.Value = result.GetResponse();
                context.Result = result;
            }
        }
    }
}
