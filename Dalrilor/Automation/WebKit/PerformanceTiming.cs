using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// The navigation timing of a page (<c>window.performance.timing</c>, times in milliseconds
    /// since 1970) and the durations derived from it.
    /// </summary>
    public class PerformanceTiming
    {
        private readonly Dictionary<string, object> timing;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceTiming"/> class.
        /// </summary>
        /// <param name="timing">
        /// The timing values by their names, such as <c>navigationStart</c>.
        /// </param>
        public PerformanceTiming(Dictionary<string, object> timing)
        {
            this.timing = timing ?? throw new ArgumentNullException(nameof(timing));
        }

        /// <summary>
        /// Gets the time spent in redirects.
        /// </summary>
        public long Redirect => this.Span("redirectStart", "redirectEnd");

        /// <summary>
        /// Gets the time spent connecting.
        /// </summary>
        public long TCP => this.Span("connectStart", "connectEnd");

        /// <summary>
        /// Gets the time spent in the application cache.
        /// </summary>
        public long AppCache => this.Span("fetchStart", "domainLookupStart");

        /// <summary>
        /// Gets the time spent looking up the domain name.
        /// </summary>
        public long DNS => this.Span("domainLookupStart", "domainLookupEnd");

        /// <summary>
        /// Gets the time from the request until the first byte of the response.
        /// </summary>
        public long Request => this.Span("requestStart", "responseStart");

        /// <summary>
        /// Gets the time spent receiving the response.
        /// </summary>
        public long Response => this.Span("responseStart", "responseEnd");

        /// <summary>
        /// Gets the time from the start of the navigation until the first byte of the response.
        /// </summary>
        public long TTFB => this.Span("navigationStart", "responseStart");

        /// <summary>
        /// Gets the time spent building the document.
        /// </summary>
        public long DomProcessing => this.Span("domLoading", "domComplete");

        /// <summary>
        /// Gets the time the DOMContentLoaded handlers took.
        /// </summary>
        public long DomContentLoaded => this.Span("domContentLoadedEventStart", "domContentLoadedEventEnd");

        /// <summary>
        /// Gets the time the load handlers took.
        /// </summary>
        public long Load => this.Span("loadEventStart", "loadEventEnd");

        /// <summary>
        /// Gets the time from the start of the navigation until the end of the load event.
        /// </summary>
        public long LoadingTime => this.Span("navigationStart", "loadEventEnd");

        /// <summary>
        /// Gets the time from the start of the navigation until the document was interactive.
        /// </summary>
        public long UX => this.Span("navigationStart", "domInteractive");

        private long Span(string start, string end)
        {
            long startTime = this.Get(start);
            long endTime = this.Get(end);

            // A phase that did not happen (either time 0) lasted no time.
            return startTime == 0 || endTime == 0 ? 0 : endTime - startTime;
        }

        private long Get(string name)
        {
            return this.timing.TryGetValue(name, out object value) && value != null ? Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
