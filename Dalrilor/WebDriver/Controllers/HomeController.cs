/*
 * Serves the web UI pages; each action takes no input and returns View() with no view name or
 * model, so MVC looks up the view named after the action, and the controller keeps no state of its
 * own.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalrilor.WebDriver.Controllers
{
    public class HomeController : Controller
    {
        public ViewResult Apps()
        {
            // Renaming any action here also changes which view it looks for, because no view name
            // is passed.
            return this.View();
        }

        public ViewResult Devices()
        {
            return this.View();
        }

        public ViewResult DeviceLog()
        {
            return this.View();
        }

        public ViewResult DeviceApplications()
        {
            return this.View();
        }

        public ViewResult DeviceNetworkStats()
        {
            return this.View();
        }

        public ViewResult DeviceStats()
        {
            return this.View();
        }

        public ViewResult EnergyLog()
        {
            return this.View();
        }

        public ViewResult Recorder()
        {
            return this.View();
        }

        public ViewResult Spy()
        {
            return this.View();
        }

        public ViewResult Sessions()
        {
            return this.View();
        }

        public ViewResult Settings()
        {
            return this.View();
        }

        public ViewResult ResignDetails()
        {
            return this.View();
        }

        public ViewResult Vnc()
        {
            // Like the other actions, this needs a view with the same name as the method, or
            // rendering fails when the result runs.
            return this.View();
        }
    }
}
