/*
 * Every results lookup returns 404 Not Found, whatever operating system, form factor or
 * manufacturer is given.
 */
using Microsoft.AspNetCore.Mvc;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Controllers
{
    public class ResultsController : Controller
    {
        private TestLogContext db = new TestLogContext();

        public ActionResult Get(string operatingSystem, string formFactor, string manufacturer)
        {
            return this.NotFound();
        }
    }
}
