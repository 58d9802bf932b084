// Stand-in for a browser (or an app's web view) on the Android device stand-in, as its debugger
// sees it: the DevTools endpoints /json/version, /json and /json/close/{id}, and a WebSocket per
// page that answers the DOM, Runtime, Input, Page and DeviceOrientation commands the project's
// debugger client sends, over a small DOM of its own (HtmlAgilityPack). It is no browser: it loads
// pages from its Pages table (or fetches http URLs), follows a link that is clicked, keeps a
// history for the device's back key, lays each element out as one 40-pixel row, and runs no
// JavaScript: the atoms are recognised by their function names and done against its DOM, and a
// script runs only when it is made of the few statements the project and its tests send
// (`return document.title;`, `arguments[0].click();`, `this.<property>`, JSON.parse, ...).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using HtmlAgilityPack.CssSelectors.NetCore;
using HtmlAgilityPack.CssSelectors.NetCore.Selectors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// A browser or web view of a <see cref="StandInDevice"/>, reached through its debugger socket.
    /// </summary>
    public sealed class StandInBrowser : IDisposable
    {
        private const int RowHeight = 40;

        private static long nextNodeId;

        private readonly HttpListener listener = new HttpListener();

        private readonly List<string> history = new List<string>();

        private readonly Dictionary<HtmlNode, long> ids = new Dictionary<HtmlNode, long>();

        private readonly Dictionary<long, HtmlNode> nodes = new Dictionary<long, HtmlNode>();

        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        private readonly object sync = new object();

        private readonly string pageId = Guid.NewGuid().ToString("N");

        private HtmlDocument document;

        private HtmlNode focused;

        private int current = -1;

        private bool pageEvents;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandInBrowser"/> class, starts it on a
        /// free loopback port and loads its first page.
        /// </summary>
        /// <param name="name">The name the browser reports.</param>
        /// <param name="width">The width of the screen.</param>
        /// <param name="url">The first page.</param>
        /// <param name="pages">The pages the browser knows, by their URL (shared, not copied).</param>
        public StandInBrowser(string name, int width, string url, ConcurrentDictionary<string, string> pages = null)
        {
            this.Name = name;
            this.Width = width;
            this.Pages = pages ?? new ConcurrentDictionary<string, string>();
            this.Navigate(url);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.listener.Prefixes.Add($"http://127.0.0.1:{this.Port}/");
            this.listener.Start();
            _ = Task.Run(this.Serve);
        }

        /// <summary>
        /// Gets the name the browser reports.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the width of the page, in pixels.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Gets the loopback port of the debugger.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the pages the browser knows, by their URL; other http URLs are fetched.
        /// </summary>
        public ConcurrentDictionary<string, string> Pages { get; }

        /// <summary>
        /// Gets the URL of the page that is shown.
        /// </summary>
        public string Url => this.history[this.current];

        /// <summary>
        /// Stops the browser.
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

        /// <summary>
        /// Goes back to the previous page, as the device's back key does.
        /// </summary>
        public void Back()
        {
            lock (this.sync)
            {
                if (this.current > 0)
                {
                    this.current--;
                    this.Load();
                }
            }
        }

        private static JObject Error(long id, string message)
        {
            return new JObject { ["id"] = id, ["error"] = new JObject { ["code"] = -32000, ["message"] = message } };
        }

        private static string Envelope(int status, JToken value)
        {
            return new JObject { ["status"] = status, ["value"] = value ?? JValue.CreateNull() }.ToString(Formatting.None);
        }

        private static string ToXPath(string selector)
        {
            var xpath = new StringBuilder("//");
            bool step = false;

            foreach (CssSelector part in CssSelector.Parse(selector))
            {
                string text = part.Selector;

                switch (part)
                {
                    case ChildCombinator _:
                    case DescendantCombinator _:
                        xpath.Append(step ? string.Empty : "*").Append(part is ChildCombinator ? "/" : "//");
                        step = false;
                        continue;

                    case TagNameSelector _:
                        xpath.Append(text.ToLowerInvariant());
                        break;

                    case IdSelector _:
                        xpath.Append(step ? string.Empty : "*").Append($"[@id='{text}']");
                        break;

                    case ClassNameSelector _:
                        xpath.Append(step ? string.Empty : "*").Append($"[contains(concat(' ', normalize-space(@class), ' '), ' {text} ')]");
                        break;

                    default:
                        var attribute = Regex.Match(text, "^([\\w-]+)\\s*(?:=\\s*[\"']?(.*?)[\"']?)?$");
                        xpath.Append(step ? string.Empty : "*").Append(attribute.Groups[2].Success ? $"[@{attribute.Groups[1].Value}='{attribute.Groups[2].Value}']" : $"[@{attribute.Groups[1].Value}]");
                        break;
                }

                step = true;
            }

            return xpath.ToString();
        }

        private void Navigate(string url)
        {
            this.history.RemoveRange(this.current + 1, this.history.Count - this.current - 1);
            this.history.Add(url);
            this.current = this.history.Count - 1;
            this.Load();
        }

        private void Load()
        {
            string html;

            if (!this.Pages.TryGetValue(this.Url, out html) && this.Url.StartsWith("http", StringComparison.Ordinal))
            {
                try
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        html = client.GetStringAsync(this.Url).GetAwaiter().GetResult();
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    html = $"<html><head><title>{this.Url}</title></head><body><p>This site can't be reached: {ex.Message}</p></body></html>";
                }
            }

            this.document = new HtmlDocument();
            this.document.LoadHtml(html ?? "<html><head></head><body></body></html>");
            this.focused = null;
        }

        private long NodeId(HtmlNode node)
        {
            if (!this.ids.TryGetValue(node, out long id))
            {
                id = Interlocked.Increment(ref nextNodeId);
                this.ids[node] = id;
                this.nodes[id] = node;
            }

            return id;
        }

        private HtmlNode Node(long id)
        {
            // A node of a page that is no longer shown is stale.
            return this.nodes.TryGetValue(id, out HtmlNode node) && node.OwnerDocument == this.document ? node : null;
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

                if (context.Request.IsWebSocketRequest)
                {
                    _ = Task.Run(() => this.Debug(context));
                    continue;
                }

                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string reply;

                lock (this.sync)
                {
                    if (path == "/json/version")
                    {
                        reply = new JObject { ["Browser"] = this.Name + "/1.0", ["Protocol-Version"] = "1.2", ["User-Agent"] = $"Mozilla/5.0 (Linux; Android 11) {this.Name}/1.0", ["WebKit-Version"] = "537.36" }.ToString();
                    }
                    else if (path == "/json" || path == "/json/list")
                    {
                        // Only one target, this page, is listed; Chrome lists every open tab and
                        // other targets such as service workers.
                        reply = new JArray(new JObject
                        {
                            ["id"] = this.pageId,
                            ["type"] = "page",
                            ["title"] = this.document.DocumentNode.SelectSingleNode("//title")?.InnerText ?? this.Url,
                            ["url"] = this.Url,
                            ["description"] = "{\"attached\":true,\"visible\":true}",
                            ["webSocketDebuggerUrl"] = $"ws://{context.Request.UserHostName}/devtools/page/{this.pageId}",
                        }).ToString();
                    }
                    else
                    {
                        // The close endpoint only gives the answer Chrome gives; the page is not
                        // closed and stays listed.
                        reply = path == "/json/close/" + this.pageId ? "Target is closing" : null;
                    }
                }

                StandInDevice.Answer(context, reply == null ? 404 : 200, reply?.StartsWith("[", StringComparison.Ordinal) == true || reply?.StartsWith("{", StringComparison.Ordinal) == true ? "application/json" : "text/plain", reply ?? "Not found");
            }
        }

        private async Task Debug(HttpListenerContext context)
        {
            try
            {
                WebSocket socket = (await context.AcceptWebSocketAsync(null).ConfigureAwait(false)).WebSocket;
                byte[] buffer = new byte[64 * 1024];

                while (socket.State == WebSocketState.Open)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult received;

                    do
                    {
                        received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                        message.Write(buffer, 0, received.Count);
                    }
                    while (!received.EndOfMessage);

                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                        return;
                    }

                    foreach (JObject reply in this.Command(JObject.Parse(Encoding.UTF8.GetString(message.ToArray()))))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                        await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException || ex is HttpListenerException)
            {
                // The debugger went away.
            }
        }

        private IEnumerable<JObject> Command(JObject command)
        {
            long id = (long)command["id"];
            string method = (string)command["method"];
            JObject parameters = command["params"] as JObject ?? new JObject();
            var replies = new List<JObject>();

            lock (this.sync)
            {
                try
                {
                    JObject result = this.Run(method, parameters);
                    // Unknown methods get code -32000 through Error; Chrome reports a method it
                    // does not know with code -32601.
                    replies.Add(result == null ? Error(id, $"'{method}' wasn't found") : new JObject { ["id"] = id, ["result"] = result });

                    if ((method == "Page.navigate" || method == "Page.reload") && this.pageEvents)
                    {
                        // Only Page.loadEventFired is sent, right after the reply; Chrome with
                        // Page enabled also sends frame and DOMContentLoaded events, and sends the
                        // load event when loading ends.
                        replies.Add(new JObject { ["method"] = "Page.loadEventFired", ["params"] = new JObject { ["timestamp"] = Environment.TickCount64 / 1000.0 } });
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is NotSupportedException || ex is JsonException || ex is FormatException || ex is System.Xml.XPath.XPathException)
                {
                    replies.Add(Error(id, ex.Message));
                }
            }

            return replies;
        }

        private JObject Run(string method, JObject parameters)
        {
            switch (method)
            {
                case "DOM.getDocument":
                    // The root carries no children, backendNodeId or documentURL, which Chrome's
                    // DOM.getDocument returns; the depth and pierce parameters are ignored.
                    return new JObject { ["root"] = new JObject { ["nodeId"] = this.NodeId(this.document.DocumentNode), ["nodeType"] = 9, ["nodeName"] = "#document" } };

                case "DOM.resolveNode":
                    HtmlNode node = this.Node((long)parameters["nodeId"]) ?? throw new InvalidOperationException("No node with given id found");
                    return new JObject { ["object"] = this.Remote(node, false) };

                case "DOM.getOuterHTML":
                    return new JObject { ["outerHTML"] = (this.Node((long)parameters["nodeId"]) ?? throw new InvalidOperationException("No node with given id found")).OuterHtml };

                case "Runtime.callFunctionOn":
                    object self = this.objects.TryGetValue((string)parameters["objectId"] ?? string.Empty, out object target) ? target : throw new InvalidOperationException("Could not find object with given id");
                    var arguments = ((parameters["arguments"] as JArray) ?? new JArray()).Select(a => a["objectId"] != null ? this.objects[(string)a["objectId"]] : (object)a["value"]).ToList();
                    return new JObject { ["result"] = this.Remote(this.Call(self, (string)parameters["functionDeclaration"], arguments), (bool?)parameters["returnByValue"] ?? false) };

                case "Runtime.getProperties":
                    // Elements report only these five properties and other objects none; Chrome
                    // lists all of an object's properties.
                    var properties = this.objects[(string)parameters["objectId"]] is HtmlNode element
                        ? new[] { "tagName", "id", "textContent", "value", "className" }.Select(p => new JObject { ["name"] = p, ["value"] = this.Remote(this.Property(element, p), true) })
                        : Enumerable.Empty<JObject>();
                    return new JObject { ["result"] = new JArray(properties) };

                case "Input.dispatchKeyEvent":
                    // Only char events type, appending their text to the value attribute of the
                    // focused node; keyDown with text, Backspace and other editing keys change
                    // nothing, unlike Chrome, where keyDown with text also inserts it.
                    if ((string)parameters["type"] == "char" && this.focused != null)
                    {
                        this.focused.SetAttributeValue("value", this.focused.GetAttributeValue("value", string.Empty) + (string)parameters["text"]);
                    }

                    return new JObject();

                case "Page.enable":
                case "Page.disable":
                    this.pageEvents = method == "Page.enable";
                    return new JObject();

                case "Page.navigate":
                    this.Navigate((string)parameters["url"]);
                    return new JObject { ["frameId"] = this.pageId };

                case "Page.reload":
                    this.Load();
                    return new JObject();

                // These gestures and orientation overrides are accepted and ignored: nothing is
                // tapped, scrolled or rotated.
                case "Input.synthesizeTapGesture":
                case "Input.synthesizeScrollGesture":
                case "DeviceOrientation.setDeviceOrientationOverride":
                case "DeviceOrientation.clearDeviceOrientationOverride":
                    return new JObject();

                default:
                    return null;
            }
        }

        private JObject Remote(object value, bool byValue)
        {
            if (value is HtmlNode node)
            {
                string objectId = $"{{\"node\":{this.NodeId(node)}}}";
                this.objects[objectId] = node;
                return new JObject { ["type"] = "object", ["subtype"] = "node", ["className"] = node == this.document.DocumentNode ? "HTMLDocument" : "HTMLElement", ["objectId"] = objectId, ["description"] = node.Name };
            }

            JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value);

            if (byValue || token is JValue)
            {
                // A null value gets type object with no subtype, where Chrome adds subtype null.
                string type = token.Type switch { JTokenType.String => "string", JTokenType.Boolean => "boolean", JTokenType.Integer or JTokenType.Float => "number", JTokenType.Null => "object", _ => "object" };
                return new JObject { ["type"] = type, ["value"] = token };
            }

            string id = $"{{\"object\":{this.objects.Count + 1}}}";
            this.objects[id] = token;
            return new JObject { ["type"] = "object", ["objectId"] = id };
        }

        /// <summary>
        /// Calls a function: an atom by its name, or an anonymous function made of known statements.
        /// </summary>
        private object Call(object self, string declaration, List<object> arguments)
        {
            Match atom = Regex.Match(declaration, @"^\s*function\s+(\w+)\s*\(");

            if (atom.Success)
            {
                return this.Atom(atom.Groups[1].Value, arguments);
            }

            int open = declaration.IndexOf('{');
            return this.Script(declaration.Substring(open + 1, declaration.LastIndexOf('}') - open - 1), self, arguments);
        }

        private string Atom(string name, List<object> arguments)
        {
            object Argument(int index) => index < arguments.Count ? arguments[index] : null;

            try
            {
                switch (name)
                {
                    case "findElements":
                    case "findElement":
                        var found = this.Find((string)(JToken)Argument(0), (string)(JToken)Argument(1));

                        if (name == "findElements")
                        {
                            return Envelope(0, new JArray(found.Select(this.Wrap)));
                        }

                        return found.Count == 0 ? Envelope(7, new JObject { ["message"] = $"Unable to locate an element with {Argument(0)} {Argument(1)}" }) : Envelope(0, this.Wrap(found[0]));

                    case "getText":
                        return Envelope(0, HtmlEntity.DeEntitize(this.Unwrap(Argument(0)).InnerText).Trim());

                    case "isDisplayed":
                        // Visibility comes from inline style and the hidden attribute only, not
                        // from computed styles, stylesheets or element size as in the WebDriver
                        // atom.
                        return Envelope(0, this.Unwrap(Argument(0)).AncestorsAndSelf().All(n => !Regex.IsMatch(n.GetAttributeValue("style", string.Empty), @"display\s*:\s*none|visibility\s*:\s*hidden") && n.Attributes["hidden"] == null));

                    case "isEnabled":
                        return Envelope(0, this.Unwrap(Argument(0)).Attributes["disabled"] == null);

                    case "click":
                        this.Click(this.Unwrap(Argument(0)));
                        return Envelope(0, null);

                    case "activeElement":
                        return Envelope(0, this.Wrap(this.focused ?? this.document.DocumentNode.SelectSingleNode("//body")));

                    case "getLocationInView":
                        return Envelope(0, new JObject { ["x"] = 0, ["y"] = this.Row(this.Unwrap(Argument(0))) * RowHeight });

                    case "getSize":
                        return Envelope(0, new JObject { ["width"] = this.Width, ["height"] = RowHeight });

                    case "executeScript":
                        var values = ((Argument(1) as JArray) ?? new JArray()).Select(a => a is JObject o && o["ELEMENT"] != null ? (object)this.Unwrap(o) : a).ToList();
                        object result = this.Script((string)(JToken)Argument(0), null, values);
                        return Envelope(0, result is HtmlNode node ? this.Wrap(node) : result == null ? null : JToken.FromObject(result));

                    default:
                        return Envelope(9, new JObject { ["message"] = $"The stand-in browser does not know the atom {name}" });
                }
            }
            catch (InvalidOperationException ex)
            {
                return Envelope(ex.Data["status"] as int? ?? 13, new JObject { ["message"] = ex.Message });
            }
        }

        private List<HtmlNode> Find(string strategy, string target)
        {
            string xpath;

            switch (strategy)
            {
                case "css":
                case "css selector":
                    xpath = ToXPath(target);
                    break;

                case "xpath":
                    xpath = target;
                    break;

                case "id":
                    xpath = $"//*[@id='{target}']";
                    break;

                case "name":
                    xpath = $"//*[@name='{target}']";
                    break;

                case "tag name":
                    xpath = "//" + target.ToLowerInvariant();
                    break;

                case "class name":
                    xpath = ToXPath("." + target);
                    break;

                case "link text":
                    xpath = $"//a[normalize-space(.)='{target}']";
                    break;

                default:
                    throw new InvalidOperationException($"Unsupported locator strategy: {strategy}") { Data = { ["status"] = 32 } };
            }

            return this.document.DocumentNode.SelectNodes(xpath)?.Where(n => n.NodeType == HtmlNodeType.Element).ToList() ?? new List<HtmlNode>();
        }

        private JObject Wrap(HtmlNode node)
        {
            return new JObject { ["ELEMENT"] = ":wdc:" + this.NodeId(node).ToString(CultureInfo.InvariantCulture) };
        }

        private HtmlNode Unwrap(object element)
        {
            if (element is HtmlNode node)
            {
                return node;
            }

            Match id = Regex.Match((string)(element as JObject)?["ELEMENT"] ?? string.Empty, @"^:wdc:(\d+)$");
            return (id.Success ? this.Node(long.Parse(id.Groups[1].Value, CultureInfo.InvariantCulture)) : null)
                ?? throw new InvalidOperationException("stale element reference: the element is not attached to the page") { Data = { ["status"] = 10 } };
        }

        private int Row(HtmlNode node)
        {
            var rows = this.document.DocumentNode.SelectSingleNode("//body")?.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).ToList() ?? new List<HtmlNode>();
            return Math.Max(0, rows.IndexOf(node));
        }

        private void Click(HtmlNode node)
        {
            this.focused = node;
            string href = node.Name == "a" ? node.GetAttributeValue("href", null) : null;

            // Clicking focuses the node and follows only an a element's href; buttons do not
            // submit forms, checkboxes do not toggle, and no click handlers run.
            if (href != null)
            {
                this.Navigate(new Uri(new Uri(this.Url), href).ToString());
            }
        }

        /// <summary>
        /// Runs a script made of <c>var</c>, <c>return</c>, call and assignment statements.
        /// </summary>
        private object Script(string script, object self, List<object> arguments)
        {
            var variables = new Dictionary<string, object>();

            // An element atom wrapped in a script: its argument variables first, then the atom.
            Match atom = Regex.Match(script, @"return\s+function\s+(\w+)\s*\(.*\((\w+)\)\s*;?\s*$", RegexOptions.Singleline);
            string statements = atom.Success ? script.Substring(0, atom.Index) : script;

            foreach (string statement in Regex.Split(statements, @";\s*(?=(?:[^""']*[""'][^""']*[""'])*[^""']*$)").Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                Match match;

                if ((match = Regex.Match(statement, @"^var\s+(\w+)\s*=\s*(.+)$", RegexOptions.Singleline)).Success)
                {
                    variables[match.Groups[1].Value] = this.Evaluate(match.Groups[2].Value, self, arguments, variables);
                }
                else if ((match = Regex.Match(statement, @"^return\s+(.+)$", RegexOptions.Singleline)).Success)
                {
                    return this.Evaluate(match.Groups[1].Value, self, arguments, variables);
                }
                else if ((match = Regex.Match(statement, @"^(.+)\.(\w+)\((.*)\)$")).Success)
                {
                    HtmlNode target = this.Unwrap(this.Evaluate(match.Groups[1].Value, self, arguments, variables));

                    if (match.Groups[2].Value == "click")
                    {
                        this.Click(target);
                    }
                    else if (match.Groups[2].Value == "focus")
                    {
                        this.focused = target;
                    }
                }
                else if ((match = Regex.Match(statement, @"^(.+)\.(\w+)\s*=\s*(.+)$")).Success)
                {
                    HtmlNode target = this.Unwrap(this.Evaluate(match.Groups[1].Value, self, arguments, variables));
                    object value = this.Evaluate(match.Groups[3].Value, self, arguments, variables);
                    string text = value is JToken token ? (string)token : Convert.ToString(value, CultureInfo.InvariantCulture);

                    if (match.Groups[2].Value == "value")
                    {
                        target.SetAttributeValue("value", text);
                    }
                    else
                    {
                        // Any property other than value, innerHTML included, replaces the node's
                        // content with the escaped text, so markup is not parsed and a property
                        // such as id does not set the attribute, as it would in a browser.
                        target.InnerHtml = HtmlDocument.HtmlEncode(text);
                    }
                }
                else
                {
                    throw new InvalidOperationException($"The stand-in browser can not run the statement '{statement}'");
                }
            }

            return atom.Success ? this.Atom(atom.Groups[1].Value, new List<object> { variables[atom.Groups[2].Value] }) : null;
        }

        private object Evaluate(string expression, object self, List<object> arguments, Dictionary<string, object> variables)
        {
            expression = expression.Trim();
            Match match;

            if (expression.StartsWith("\"", StringComparison.Ordinal) || expression.StartsWith("'", StringComparison.Ordinal))
            {
                return expression[0] == '"' ? JsonConvert.DeserializeObject<string>(expression) : expression.Substring(1, expression.Length - 2);
            }

            if (double.TryParse(expression, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }

            if ((match = Regex.Match(expression, @"^\[(.*)\]$")).Success)
            {
                return new JArray(match.Groups[1].Value.Split(',').Select(e => JToken.FromObject(this.Evaluate(e, self, arguments, variables))));
            }

            if ((match = Regex.Match(expression, @"^JSON\.parse\((.+)\)$")).Success)
            {
                object json = this.Evaluate(match.Groups[1].Value, self, arguments, variables);
                return JToken.Parse(json is JToken token ? (string)token : (string)json);
            }

            switch (expression)
            {
                case "this":
                    return self;

                case "document.URL":
                case "window.location.href":
                    return this.Url;

                case "document.title":
                    return this.document.DocumentNode.SelectSingleNode("//title")?.InnerText ?? string.Empty;

                case "document.documentElement.clientWidth":
                    return this.Width;

                case "document.documentElement.clientHeight":
                    return RowHeight * Math.Max(1, this.document.DocumentNode.SelectSingleNode("//body")?.Descendants().Count(n => n.NodeType == HtmlNodeType.Element) ?? 1);

                case "window.performance.timing":
                    // Both timing fields are fixed at 0; a browser gives real timestamps here.
                    return new JObject { ["navigationStart"] = 0, ["loadEventEnd"] = 0 };
            }

            if ((match = Regex.Match(expression, @"^arguments\[(\d+)\]$")).Success)
            {
                int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                return index < arguments.Count ? arguments[index] : null;
            }

            if (variables.TryGetValue(expression, out object variable))
            {
                return variable;
            }

            if ((match = Regex.Match(expression, @"^(.+)\.(\w+)$")).Success)
            {
                object target = this.Evaluate(match.Groups[1].Value, self, arguments, variables);
                return target is JObject json && !(json["ELEMENT"] is JValue) ? json[match.Groups[2].Value] : this.Property(this.Unwrap(target), match.Groups[2].Value);
            }

            throw new InvalidOperationException($"The stand-in browser can not evaluate '{expression}'");
        }

        private object Property(HtmlNode node, string name)
        {
            switch (name)
            {
                case "tagName":
                    return node.Name.ToUpperInvariant();

                case "textContent":
                case "innerText":
                    // innerText is the same as textContent here; a browser's innerText leaves out
                    // hidden text and the text of script and style elements and follows layout for
                    // line breaks.
                    return HtmlEntity.DeEntitize(node.InnerText);

                case "className":
                    return node.GetAttributeValue("class", string.Empty);

                case "value":
                    return node.GetAttributeValue("value", string.Empty);

                default:
                    // Any other name reads the attribute of that name, null if missing; a browser
                    // reads the DOM property, which may differ from the attribute or be undefined.
                    return node.GetAttributeValue(name, null);
            }
        }
    }
}
