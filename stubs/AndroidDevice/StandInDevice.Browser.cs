// Stand-in for the browser and the web views of an Android device: `am start` of the browser's
// activity starts a StandInBrowser whose debugger listens on the abstract socket
// @chrome_devtools_remote; an app whose test server is instrumented shows a web view, debugged on
// @webview_devtools_remote_<pid>. The device's back key (`input keyevent 4`) goes back in the
// browser's history.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The browser part of the <see cref="StandInDevice"/>.
    /// </summary>
    public sealed partial class StandInDevice
    {
        /// <summary>
        /// The package of the device's browser.
        /// </summary>
        public const string BrowserPackage = "com.android.chrome";

        /// <summary>
        /// The abstract socket of the browser's debugger.
        /// </summary>
        public const string BrowserSocket = "chrome_devtools_remote";

        /// <summary>
        /// The page an app's web view shows.
        /// </summary>
        public const string WebViewUrl = "file:///android_asset/index.html";

        private const int BackKey = 4;

        private readonly ConcurrentDictionary<string, int> socketPorts = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Gets the pages the browser and the web views know, by their URL.
        /// </summary>
        public ConcurrentDictionary<string, string> Pages { get; } = new ConcurrentDictionary<string, string>(new Dictionary<string, string>
        {
            ["about:blank"] = "<html><head><title></title></head><body></body></html>",
            [WebViewUrl] = "<html><head><title>Web view</title></head><body><p id=\"greeting\">Hello from the web view</p></body></html>",
        });

        /// <summary>
        /// Gets the running browser, or <c>null</c>.
        /// </summary>
        public StandInBrowser Browser { get; private set; }

        /// <summary>
        /// Gets the web views of the running apps, by the app's package.
        /// </summary>
        public ConcurrentDictionary<string, StandInBrowser> WebViews { get; } = new ConcurrentDictionary<string, StandInBrowser>();

        /// <summary>
        /// Starts an activity: the browser's starts the browser (once) on the URL of <c>-d</c>.
        /// </summary>
        private string StartActivity(List<string> args)
        {
            int component = args.IndexOf("-n");
            int data = args.IndexOf("-d");
            string name = component > 0 && component + 1 < args.Count ? args[component + 1] : args[args.Count - 1];
            this.focused = name;

            if (name.StartsWith(BrowserPackage + "/", StringComparison.Ordinal) && this.Browser == null)
            {
                this.Browser = new StandInBrowser("Chrome", this.Width, data > 0 && data + 1 < args.Count ? args[data + 1] : "about:blank", this.Pages);
                this.Open(BrowserSocket);
                this.socketPorts[BrowserSocket] = this.Browser.Port;
            }

            return $"Starting: Intent {{ cmp={name} }}\n";
        }

        /// <summary>
        /// Shows a web view in a running app.
        /// </summary>
        private void OpenWebView(string package)
        {
            var webView = new StandInBrowser("WebView", this.Width, WebViewUrl, this.Pages);
            string socket = $"webview_devtools_remote_{Interlocked.Increment(ref this.nextPid)}";
            this.WebViews.AddOrUpdate(package, webView, (key, old) => { old.Dispose(); return webView; });
            this.Open(socket);
            this.socketPorts[socket] = webView.Port;
        }

        /// <summary>
        /// Turns a device socket served by a browser into the loopback port of its debugger.
        /// </summary>
        private string Resolve(string remote)
        {
            string name = remote.Substring(remote.IndexOf(':') + 1);
            return remote.StartsWith("localabstract:", StringComparison.Ordinal) && this.socketPorts.TryGetValue(name, out int port) ? $"tcp:{port}" : remote;
        }

        /// <summary>
        /// Input events: the back key goes back in the browser.
        /// </summary>
        private string Input(List<string> args)
        {
            if (args.Count > 2 && args[1] == "keyevent" && args.Last() == BackKey.ToString(System.Globalization.CultureInfo.InvariantCulture))
            {
                this.Browser?.Back();
            }

            return string.Empty;
        }
    }
}
