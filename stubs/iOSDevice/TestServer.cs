// Stand-in for the in-app test server an app under test carries, on its device port: HTTP/1.1 on
// the connection usbmuxd hands over, answering the routes the iOS native driver posts with raw JSON
// bodies: qmmap (find the views a query selects) and map (run an operation, tap, on them), over a
// small widget tree. A tap on a button writes "<name> tapped" into the status label.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace iOSDevice
{
    /// <summary>
    /// The in-app test server.
    /// </summary>
    public class TestServer
    {
        /// <summary>
        /// The device port the test server listens on.
        /// </summary>
        public const int Port = 37265;

        private readonly object sync = new object();

        /// <summary>
        /// Gets the root of the view tree: a window with a status label and two buttons. The
        /// accessibility label goes in <see cref="AgentWidget.Name"/>, the text in <see cref="AgentWidget.Label"/>.
        /// </summary>
        public AgentWidget Root { get; } = new AgentWidget
        {
            Type = "UIWindow",
            Name = "window",
            Label = string.Empty,
            Frame = new[] { 0, 0, 375, 667 },
            Children =
            {
                new AgentWidget { Type = "UILabel", Name = "status", Label = "Ready", Frame = new[] { 20, 80, 335, 30 } },
                new AgentWidget { Type = "UIButton", Name = "OK", Label = "OK", Frame = new[] { 20, 200, 160, 44 } },
                new AgentWidget { Type = "UIButton", Name = "Cancel", Label = "Cancel", Frame = new[] { 195, 200, 160, 44 } },
            },
        };

        /// <summary>
        /// Serves HTTP requests on <paramref name="stream"/> until the client closes it.
        /// </summary>
        public async Task Serve(Stream stream, CancellationToken cancellationToken)
        {
            while (true)
            {
                string requestLine = await DeviceAgent.ReadLine(stream, cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrEmpty(requestLine))
                {
                    return;
                }

                int length = 0;
                string header;
                while (!string.IsNullOrEmpty(header = await DeviceAgent.ReadLine(stream, cancellationToken).ConfigureAwait(false)))
                {
                    if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        length = int.Parse(header.Substring(15).Trim());
                    }
                }

                byte[] body = length == 0 ? Array.Empty<byte>() : await DeviceStandIn.ReadExactly(stream, length, cancellationToken).ConfigureAwait(false);
                JsonObject reply = this.Handle(requestLine.Split(' ')[1].Split('?')[0].Trim('/'), body.Length == 0 ? null : JsonNode.Parse(body) as JsonObject);

                byte[] content = Encoding.UTF8.GetBytes(reply.ToJsonString());
                byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length, cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(content, 0, content.Length, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private JsonObject Handle(string path, JsonObject body)
        {
            lock (this.sync)
            {
                switch (path)
                {
                    case "qmmap":
                        return Success(this.Select((string)body?["view"] ?? (string)body?["query"]).Select(this.Describe));

                    case "map":
                        var views = this.Select((string)body?["query"]).ToArray();
                        string operation = (string)body?["operation"]?["method_name"];
                        if (operation != "tap")
                        {
                            return new JsonObject { ["outcome"] = "ERROR", ["reason"] = $"unknown operation {operation}", ["details"] = string.Empty };
                        }

                        foreach (var view in views)
                        {
                            this.Root.Descendants().First(w => w.Name == "status").Label = $"{view.Name} tapped";
                        }

                        return Success(views.Select(v => (JsonNode)this.Describe(v)));

                    default:
                        return new JsonObject { ["outcome"] = "ERROR", ["reason"] = $"unknown route {path}", ["details"] = string.Empty };
                }
            }
        }

        /// <summary>
        /// Selects views by a query of the form <c>[all ]view[:'UIClass'] name:'value' … [index:n]</c>;
        /// the names are marked (accessibility label), text and hash.
        /// </summary>
        private IEnumerable<AgentWidget> Select(string query)
        {
            var match = Regex.Match(query ?? string.Empty, @"^(?:all )?view(?::'([^']*)')?(.*)$");
            if (!match.Success)
            {
                return Enumerable.Empty<AgentWidget>();
            }

            string type = match.Groups[1].Success ? match.Groups[1].Value : null;
            var terms = Regex.Matches(match.Groups[2].Value, @"(\w+):(?:'([^']*)'|(\S+))").Select(m => (Key: m.Groups[1].Value, Value: m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value)).ToArray();
            var found = this.Root.Descendants().Where(w => (type == null || w.Type == type) && terms.Where(t => t.Key != "index").All(t => this.Property(w, t.Key) == t.Value));
            var index = terms.Where(t => t.Key == "index").Select(t => int.Parse(t.Value)).ToArray();
            return index.Length == 0 ? found : found.Skip(index[0]).Take(1);
        }

        private string Property(AgentWidget widget, string name)
        {
            switch (name)
            {
                case "marked":
                case "accessibilityLabel":
                    return widget.Name;
                case "text":
                    return widget.Label;
                case "hash":
                    return this.Hash(widget).ToString();
                default:
                    return null;
            }
        }

        private int Hash(AgentWidget widget)
        {
            return 1000 + this.Root.Descendants().ToList().IndexOf(widget);
        }

        private JsonObject Describe(AgentWidget widget)
        {
            var parent = this.Root.Descendants().FirstOrDefault(w => w.Children.Contains(widget));
            return new JsonObject
            {
                ["id"] = widget.Name,
                ["enabled"] = true,
                ["contentDescription"] = widget.Name,
                ["text"] = widget.Label,
                ["visible"] = true,
                ["checked"] = false,
                ["tag"] = null,
                ["description"] = widget.Name,
                ["class"] = widget.Type,
                ["rect"] = new JsonObject { ["x"] = widget.Frame[0], ["y"] = widget.Frame[1], ["width"] = widget.Frame[2], ["height"] = widget.Frame[3], ["center_x"] = widget.Frame[0] + (widget.Frame[2] / 2), ["center_y"] = widget.Frame[1] + (widget.Frame[3] / 2) },
                ["hashCode"] = this.Hash(widget),
                ["parentHashCode"] = parent == null ? 0 : this.Hash(parent),
                ["react_test_id"] = null,
                ["view_tag_native_id"] = null,
                ["classHierarchy"] = new JsonArray(widget.Type, "UIView", "NSObject"),
            };
        }

        private static JsonObject Success(IEnumerable<JsonNode> results)
        {
            return new JsonObject { ["outcome"] = "SUCCESS", ["results"] = new JsonArray(results.ToArray()) };
        }
    }
}
