/*
 * Holds per-session timeouts, set in the constructor to defaults and freely settable afterwards.
 */
namespace Dalrilor.WebDriver.State
{
    using System;

    public class SessionTimeouts
    {
        /// <summary>
        /// Defaults: script 30 s, page load 300 s (five minutes), implicit wait zero, screenshot 10
        /// s.
        /// </summary>
        public SessionTimeouts()
        {
            this.ScriptTimeout = TimeSpan.FromMilliseconds(30000);
            this.PageLoadTimeout = TimeSpan.FromMilliseconds(300000);
            this.ImplicitWaitTimeout = TimeSpan.Zero;
            this.ScreenshotTimeout = TimeSpan.FromSeconds(10);
        }

        public TimeSpan ScriptTimeout { get; set; }

        public TimeSpan PageLoadTimeout { get; set; }

        public TimeSpan ImplicitWaitTimeout { get; set; }

        public TimeSpan ScreenshotTimeout { get; set; }
    }
}
