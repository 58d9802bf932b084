namespace Dalrilor.WebDriver.Controllers
{
    using Dalrilor.WebDriver.Models;

    using Microsoft.AspNetCore.Mvc;

    using Status = Dalrilor.WebDriver.Models.Status;

    /// <summary>
    /// Responds to queries for the status of the server.
    /// </summary>
    public class StatusController : WebDriverController
    {
        /// <summary>
        /// The status.
        /// </summary>
        private readonly Status status;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusController"/> class.
        /// </summary>
        /// <param name="status">
        /// The status to report.
        /// </param>
        public StatusController(Status status)
        {
            // The same Status instance is returned for every request, so any change to it shows in
            // all later responses.
            this.status = status;
        }

        /// <summary>
        /// Both attributes are needed: HttpGet limits the verb, and Route gives the fixed URL.
        /// </summary>
        [HttpGet]
        [Route("wd/hub/status")]
        public Status GetStatus()
        {
            return this.status;
        }
    }
}
