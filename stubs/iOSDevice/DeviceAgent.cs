// Stand-in for the device agent, the XCUITest-hosted WebDriver server on device port 8100: HTTP/1.1
// on the connection usbmuxd hands over, answering the JSON-wire routes the iOS Device-session
// interpreter calls (status, session, element(s), click, text, name, displayed, rect, source,
// window size) over a small widget tree. A click on a button writes "<name> tapped" into the
// status text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace iOSDevice
{
    /// <summary>
    /// A widget of the agent's tree.
    /// </summary>
    public class AgentWidget
    {
        /// <summary>
        /// Gets or sets the element type, e.g. <c>XCUIElementTypeButton</c>.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the accessibility name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label, the text the widget shows.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the frame: x, y, width, height.
        /// </summary>
        public int[] Frame { get; set; } = new int[4];

        /// <summary>
        /// Gets the child widgets.
        /// </summary>
        public List<AgentWidget> Children { get; } = new List<AgentWidget>();

        /// <summary>
        /// Gets the widget and all its descendants, depth first.
        /// </summary>
        public IEnumerable<AgentWidget> Descendants()
        {
            yield return this;
            foreach (var widget in this.Children.SelectMany(c => c.Descendants()))
            {
                yield return widget;
            }
        }
    }

    /// <summary>
    /// The device agent.
    /// </summary>
    public class DeviceAgent
    {
        /// <summary>
        /// The device port the agent listens on.
        /// </summary>
        public const int Port = 8100;

        private readonly object sync = new object();
        private readonly List<AgentWidget> elements = new List<AgentWidget>();

        /// <summary>
        /// Gets the root of the widget tree: an app with a status text and two buttons.
        /// </summary>
        public AgentWidget Root { get; } = new AgentWidget
        {
            Type = "XCUIElementTypeApplication",
            Name = "StandIn",
            Label = "StandIn",
            Frame = new[] { 0, 0, 375, 667 },
            Children =
            {
                new AgentWidget { Type = "XCUIElementTypeStaticText", Name = "status", Label = "Ready", Frame = new[] { 20, 80, 335, 30 } },
                new AgentWidget { Type = "XCUIElementTypeButton", Name = "OK", Label = "OK", Frame = new[] { 20, 200, 160, 44 } },
                new AgentWidget { Type = "XCUIElementTypeButton", Name = "Cancel", Label = "Cancel", Frame = new[] { 195, 200, 160, 44 } },
            },
        };

        /// <summary>
        /// Gets the id of the session the agent opened.
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// Serves HTTP requests on <paramref name="stream"/> until the client closes it.
        /// </summary>
        public async Task Serve(Stream stream, CancellationToken cancellationToken)
        {
            while (true)
            {
                string requestLine = await ReadLine(stream, cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrEmpty(requestLine))
                {
                    return;
                }

                int length = 0;
                string header;
                while (!string.IsNullOrEmpty(header = await ReadLine(stream, cancellationToken).ConfigureAwait(false)))
                {
                    // Only Content-Length framing is read; a chunked request body, which HTTP/1.1
                    // servers accept, is not decoded, so its bytes would be read as the next
                    // request line.
                    if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        length = int.Parse(header.Substring(15).Trim());
                    }
                }

                byte[] body = length == 0 ? Array.Empty<byte>() : await DeviceStandIn.ReadExactly(stream, length, cancellationToken).ConfigureAwait(false);
                string[] parts = requestLine.Split(' ');
                (int status, JsonObject reply) = this.Handle(parts[0], parts[1].Split('?')[0].Trim('/'), body.Length == 0 ? null : JsonNode.Parse(body) as JsonObject);

                byte[] content = Encoding.UTF8.GetBytes(reply.ToJsonString());
                byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length, cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(content, 0, content.Length, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private (int, JsonObject) Handle(string method, string path, JsonObject body)
        {
            lock (this.sync)
            {
                string[] segments = path.Split('/');

                if (path == "status")
                {
                    return Reply(this.SessionId, new JsonObject { ["ready"] = true });
                }

                if (method == "POST" && path == "session")
                {
                    this.SessionId = Guid.NewGuid().ToString().ToUpperInvariant();
                    return Reply(this.SessionId, new JsonObject { ["sessionId"] = this.SessionId });
                }

                if (segments.Length < 3 || segments[0] != "session" || segments[1] != this.SessionId)
                {
                    return (404, Error(6, "invalid session id"));
                }

                string command = string.Join("/", segments.Skip(2));
                if (command == "source")
                {
                    return Reply(this.SessionId, Source(this.Root));
                }

                if (command == "window/size")
                {
                    return Reply(this.SessionId, new JsonObject { ["width"] = this.Root.Frame[2], ["height"] = this.Root.Frame[3] });
                }

                if (method == "POST" && (command == "element" || command == "elements"))
                {
                    var found = this.Find((string)body?["using"], (string)body?["value"]).ToArray();
                    if (command == "elements")
                    {
                        return Reply(this.SessionId, new JsonArray(found.Select(w => (JsonNode)this.Reference(w)).ToArray()));
                    }

                    return found.Length == 0 ? (404, Error(7, "no such element")) : Reply(this.SessionId, this.Reference(found[0]));
                }

                if (segments.Length >= 4 && segments[2] == "element" && int.TryParse(segments[3], out int index) && index < this.elements.Count)
                {
                    var widget = this.elements[index];
                    switch (string.Join("/", segments.Skip(4)))
                    {
                        case "click":
                            this.Root.Descendants().First(w => w.Name == "status").Label = $"{widget.Name} tapped";
                            return Reply(this.SessionId, null);
                        case "text":
                            return Reply(this.SessionId, widget.Label);
                        case "name":
                            return Reply(this.SessionId, widget.Type);
                        case "displayed":
                            // Every widget reports itself displayed in this stub, whereas a
                            // WebDriver server reports whether the element is actually visible.
                            return Reply(this.SessionId, true);
                        case "rect":
                            return Reply(this.SessionId, new JsonObject { ["x"] = widget.Frame[0], ["y"] = widget.Frame[1], ["width"] = widget.Frame[2], ["height"] = widget.Frame[3] });
                    }
                }

                return (404, Error(9, $"unknown command {method} {path}"));
            }
        }

        private IEnumerable<AgentWidget> Find(string strategy, string value)
        {
            Func<AgentWidget, bool> match;
            switch (strategy)
            {
                case "id":
                case "name":
                case "accessibility id":
                    match = w => w.Name == value;
                    break;
                case "class name":
                    match = w => w.Type == value;
                    break;
                case "predicate string":
                    // Comparisons joined by AND: type, name, label or value == 'text'.
                    var terms = Regex.Matches(value ?? string.Empty, @"(\w+)\s*==\s*'([^']*)'").Select(m => (Key: m.Groups[1].Value, Value: m.Groups[2].Value)).ToArray();
                    // Other NSPredicate syntax, such as OR, CONTAINS or BEGINSWITH, is not parsed:
                    // text around the == terms is ignored. A predicate with no such term matches
                    // nothing, and a key other than type, name, label or value compares null
                    // against the quoted text, so it never matches.
                    match = w => terms.Length > 0 && terms.All(t => Property(w, t.Key) == t.Value);
                    break;
                default:
                    // An unsupported strategy, such as xpath or class chain, gives an empty result
                    // here, so "elements" answers an empty array and "element" answers no such
                    // element, where a WebDriver server rejects the request as an invalid
                    // argument.
                    return Enumerable.Empty<AgentWidget>();
            }

            return this.Root.Descendants().Where(match);
        }

        private JsonObject Reference(AgentWidget widget)
        {
            int index = this.elements.IndexOf(widget);
            if (index < 0)
            {
                index = this.elements.Count;
                this.elements.Add(widget);
            }

            return new JsonObject { ["ELEMENT"] = index.ToString(), ["element-6066-11e4-a52e-4f735466cecf"] = index.ToString() };
        }

        private static string Property(AgentWidget widget, string name)
        {
            switch (name)
            {
                case "type":
                    return widget.Type;
                case "name":
                    return widget.Name;
                case "label":
                case "value":
                    return widget.Label;
                default:
                    return null;
            }
        }

        private static string Source(AgentWidget widget)
        {
            var element = new System.Xml.Linq.XElement(
                widget.Type,
                new System.Xml.Linq.XAttribute("type", widget.Type),
                new System.Xml.Linq.XAttribute("name", widget.Name),
                new System.Xml.Linq.XAttribute("label", widget.Label),
                new System.Xml.Linq.XAttribute("x", widget.Frame[0]),
                new System.Xml.Linq.XAttribute("y", widget.Frame[1]),
                new System.Xml.Linq.XAttribute("width", widget.Frame[2]),
                new System.Xml.Linq.XAttribute("height", widget.Frame[3]),
                new System.Xml.Linq.XAttribute("enabled", "true"),
                new System.Xml.Linq.XAttribute("visible", "true"),
                widget.Children.Select(c => System.Xml.Linq.XElement.Parse(Source(c))));
            return element.ToString();
        }

        private static (int, JsonObject) Reply(string sessionId, JsonNode value)
        {
            return (200, new JsonObject { ["status"] = 0, ["sessionId"] = sessionId, ["value"] = value });
        }

        private static JsonObject Error(int status, string message)
        {
            return new JsonObject { ["status"] = status, ["value"] = new JsonObject { ["error"] = message, ["message"] = message } };
        }

        internal static async Task<string> ReadLine(Stream stream, CancellationToken cancellationToken)
        {
            var line = new StringBuilder();
            byte[] one = new byte[1];
            while (await stream.ReadAsync(one, 0, 1, cancellationToken).ConfigureAwait(false) == 1)
            {
                if (one[0] == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }

                line.Append((char)one[0]);
            }

            return line.Length == 0 ? null : line.ToString();
        }
    }
}
