namespace Dalrilor.WebDriver.Controllers
{
    using Dalrilor.Runtime.TestExecution;
    using Dalrilor.WebDriver.State;

    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Base class for controllers which act on a WebDriver session.
    /// </summary>
    [ServiceFilter(typeof(WebDriverResponseActionFilter))]
    [ServiceFilter(typeof(WebDriverExceptionFilter))]
    [ApiExplorerSettings(IgnoreApi = false)]
    public class WebDriverController : Controller
    {
        /// <summary>
        /// Gets or sets the current session.
        /// </summary>
        public Session Session { get; set; }

        /// <summary>
        /// Gets the player.
        /// </summary>
        public Player Player
        {
            // This throws if Session was not set before an action runs.
            get
            {
                return this.Session.Player;
            }
        }
    }
}
