// Stand-in for the on-device automation agent of Device sessions (a UIAutomator2-style
// instrumentation server): the stand-in device starts it when the agent's instrumentation is
// launched (`am instrument -w ... io.appium.uiautomator2.server.test/<runner>`), on the device
// port 6790. It answers the JSON-wire routes under /wd/hub/ that the project's Selenium
// interpreter sends (status, session, settings, element(s) by id, xpath, class name or
// accessibility id, click, text, rect, attributes, source, key codes, window size) over a small
// widget tree of the device's own screen. It runs no Android code: a click checks a checkable
// widget and counts the click.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json.Linq;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The on-device agent of a <see cref="StandInDevice"/>.
    /// </summary>
    public sealed class StandInDeviceAgent : IDisposable
    {
        private const int NoSuchElement = 7;

        private const int UnknownCommand = 9;

        private readonly HttpListener listener = new HttpListener();

        private readonly List<Widget> widgets = new List<Widget>();

        private readonly object sync = new object();

        private readonly int width;

        private readonly int height;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandInDeviceAgent"/> class and starts it on a free loopback port.
        /// </summary>
        /// <param name="width">The width of the screen.</param>
        /// <param name="height">The height of the screen.</param>
        public StandInDeviceAgent(int width, int height)
        {
            this.width = width;
            this.height = height;

            var root = new Widget(this, null, "android.widget.FrameLayout", "com.android.launcher3", null, null, 0, 0, width, height);
            new Widget(this, root, "android.widget.TextView", "com.android.launcher3", "com.android.launcher3:id/clock", "12:00", 0, 0, width, 80);
            new Widget(this, root, "android.widget.Switch", "com.android.settings", "com.android.settings:id/wifi", "Wi-Fi", 0, 80, width, 80) { Checkable = true };
            new Widget(this, root, "android.widget.TextView", "com.android.launcher3", null, "Chrome", 0, height - 80, 90, 80) { ContentDescription = "Chrome" };

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.listener.Prefixes.Add($"http://127.0.0.1:{this.Port}/");
            this.listener.Start();
            _ = Task.Run(this.Serve);
        }

        /// <summary>
        /// Gets the loopback port the agent listens on.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the number of clicks each widget received, by its text.
        /// </summary>
        public Dictionary<string, int> Clicks { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Stops the agent.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static JObject Reply(string sessionId, int status, JToken value)
        {
            return new JObject { ["sessionId"] = sessionId, ["status"] = status, ["value"] = value ?? JValue.CreateNull() };
        }

        private async Task Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context = await StandInDevice.Accept(this.listener).ConfigureAwait(false);

                if (context == null)
                {
                    return;
                }

                string body;

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                JObject reply;

                lock (this.sync)
                {
                    try
                    {
                        reply = this.Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body.StartsWith("{", StringComparison.Ordinal) ? JObject.Parse(body) : new JObject());
                    }
                    catch (Exception ex)
                    {
                        reply = Reply(null, 13, new JObject { ["message"] = ex.Message });
                    }
                }

                StandInDevice.Answer(context, 200, "application/json; charset=utf-8", reply.ToString());
            }
        }

        private JObject Handle(string method, string path, JObject request)
        {
            if (path == "/wd/hub/status")
            {
                return Reply(null, 0, new JObject { ["ready"] = true, ["message"] = "The agent is ready" });
            }

            // Any capabilities in the request are ignored here, and each POST hands out a fresh
            // session ID, unlike the real agent, which reads the capabilities to set up its
            // session.
            if (path == "/wd/hub/session" && method == "POST")
            {
                return Reply(Guid.NewGuid().ToString(), 0, new JObject());
            }

            Match match = Regex.Match(path, "^/wd/hub/session/([^/]+)/?(.*)$");

            if (!match.Success)
            {
                return Reply(null, UnknownCommand, new JObject { ["message"] = $"No route {method} {path}" });
            }

            // The session ID is never checked against the one handed out, so any ID reaches a
            // route here, where the real agent answers an unknown session with an error.
            string session = match.Groups[1].Value;
            string command = match.Groups[2].Value;
            Match element = Regex.Match(command, "^element/([^/]+)/(.+)$");

            if (element.Success)
            {
                Widget widget = this.widgets.FirstOrDefault(w => w.Id == element.Groups[1].Value);
                return widget == null
                    ? Reply(session, 10, new JObject { ["message"] = "The element is no longer attached to the screen" })
                    : Reply(session, 0, this.ElementCommand(widget, element.Groups[2].Value));
            }

            switch (command)
            {
                // In this stub these routes only answer success: a settings change, a key code or
                // a tap leaves the widget tree and Clicks unchanged, whereas the real agent
                // applies the setting, sends the key or taps the screen.
                case "":
                case "appium/settings":
                case "appium/device/press_keycode":
                case "appium/tap":
                    return Reply(session, 0, null);

                case "element":
                case "elements":
                    var found = this.Find(((string)request["using"] ?? string.Empty).Replace(" ", string.Empty), (string)request["value"] ?? string.Empty);

                    if (command == "elements")
                    {
                        return Reply(session, 0, new JArray(found.Select(w => new JObject { ["ELEMENT"] = w.Id })));
                    }

                    return found.Count == 0
                        ? Reply(session, NoSuchElement, new JObject { ["message"] = "An element could not be located on the page using the given search parameters." })
                        : Reply(session, 0, new JObject { ["ELEMENT"] = found[0].Id });

                case "source":
                    return Reply(session, 0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + this.Source().ToString(SaveOptions.DisableFormatting));

                case "window/size":
                case "window/currentWidow/size":
                    return Reply(session, 0, new JObject { ["width"] = this.width, ["height"] = this.height });

                default:
                    return Reply(session, UnknownCommand, new JObject { ["message"] = $"No route {method} {path}" });
            }
        }

        private JToken ElementCommand(Widget widget, string command)
        {
            switch (command)
            {
                case "click":
                    widget.Checked = widget.Checkable ? !widget.Checked : widget.Checked;
                    this.Clicks[widget.Text ?? widget.ClassName] = this.Clicks.TryGetValue(widget.Text ?? widget.ClassName, out int clicks) ? clicks + 1 : 1;
                    return null;

                case "text":
                    return widget.Text ?? string.Empty;

                case "name":
                    return widget.ClassName;

                case "rect":
                    return new JObject { ["x"] = widget.X, ["y"] = widget.Y, ["width"] = widget.Width, ["height"] = widget.Height };

                case "location":
                    return new JObject { ["x"] = widget.X, ["y"] = widget.Y };

                case "size":
                    return new JObject { ["width"] = widget.Width, ["height"] = widget.Height };

                default:
                    return command.StartsWith("attribute/", StringComparison.Ordinal)
                        ? (string)widget.ToXml(0).Attribute(command.Substring(10))
                        : throw new InvalidOperationException($"Unknown element command {command}");
            }
        }

        private List<Widget> Find(string strategy, string value)
        {
            switch (strategy.ToLowerInvariant())
            {
                case "id":
                    return this.widgets.Where(w => w.ResourceId != null && (w.ResourceId == value || w.ResourceId.EndsWith(":id/" + value, StringComparison.Ordinal))).ToList();

                case "classname":
                    return this.widgets.Where(w => w.ClassName == value).ToList();

                case "accessibilityid":
                    return this.widgets.Where(w => w.ContentDescription == value).ToList();

                case "xpath":
                    return this.Source().XPathSelectElements(value).Select(e => e.Annotation<Widget>()).Where(w => w != null).ToList();

                // Only the four strategies above are served; others, such as a UiAutomator
                // selector, which the real agent supports, throw here and reach the client as
                // status 13.
                default:
                    throw new NotSupportedException($"The strategy {strategy} is not supported");
            }
        }

        private XElement Source()
        {
            // Rotation is always reported as 0 here, while the real agent reports the device's
            // current rotation.
            var hierarchy = new XElement("hierarchy", new XAttribute("index", 0), new XAttribute("class", "hierarchy"), new XAttribute("rotation", 0), new XAttribute("width", this.width), new XAttribute("height", this.height));
            hierarchy.Add(this.widgets[0].ToXml(0));
            return hierarchy;
        }

        /// <summary>
        /// One view of the screen.
        /// </summary>
        private sealed class Widget
        {
            private readonly List<Widget> children = new List<Widget>();

            public Widget(StandInDeviceAgent agent, Widget parent, string className, string package, string resourceId, string text, int x, int y, int width, int height)
            {
                this.ClassName = className;
                this.Package = package;
                this.ResourceId = resourceId;
                this.Text = text;
                this.X = x;
                this.Y = y;
                this.Width = width;
                this.Height = height;
                this.Id = (agent.widgets.Count + 1).ToString(CultureInfo.InvariantCulture);
                agent.widgets.Add(this);
                parent?.children.Add(this);
            }

            public string Id { get; }

            public string ClassName { get; }

            public string Package { get; }

            public string ResourceId { get; }

            public string Text { get; }

            public string ContentDescription { get; set; }

            public bool Checkable { get; set; }

            public bool Checked { get; set; }

            public int X { get; }

            public int Y { get; }

            public int Width { get; }

            public int Height { get; }

            public XElement ToXml(int index)
            {
                string Flag(bool value) => value ? "true" : "false";
                // Apart from text, ids, package, content description and the checkable and checked
                // state, every flag is fixed (always clickable, enabled and displayed, never
                // focusable, focused, selected, scrollable, long-clickable or a password), where
                // the real agent reports each view's actual state.
                var element = new XElement(
                    this.ClassName,
                    new XAttribute("index", index),
                    new XAttribute("text", this.Text ?? string.Empty),
                    new XAttribute("resource-id", this.ResourceId ?? string.Empty),
                    new XAttribute("class", this.ClassName),
                    new XAttribute("package", this.Package),
                    new XAttribute("content-desc", this.ContentDescription ?? string.Empty),
                    new XAttribute("checkable", Flag(this.Checkable)),
                    new XAttribute("checked", Flag(this.Checked)),
                    new XAttribute("clickable", "true"),
                    new XAttribute("enabled", "true"),
                    new XAttribute("focusable", "false"),
                    new XAttribute("focused", "false"),
                    new XAttribute("long-clickable", "false"),
                    new XAttribute("password", "false"),
                    new XAttribute("scrollable", "false"),
                    new XAttribute("selected", "false"),
                    new XAttribute("displayed", "true"),
                    new XAttribute("bounds", $"[{this.X},{this.Y}][{this.X + this.Width},{this.Y + this.Height}]"));
                element.AddAnnotation(this);
                element.Add(this.children.Select((c, i) => c.ToXml(i)));
                return element;
            }
        }
    }
}
