// Stand-in for the on-device instrumentation test server that a native Android session drives:
// the stand-in device starts one when the test package's instrumentation is launched
// (`am instrument ... <pkg>.test/<runner>`). It answers the control routes (ready, ping, kill,
// process info, start-application), the widget queries and method calls of /map, the gestures of
// /gesture and the commands posted to /, over a small widget tree of its own. It runs no Android
// code; a tap focuses the widget, `keyboard_enter_text` types into the focused widget. The screen
// holds one map view (zoom, centre, markers) that the get/set_map2_* commands read and move; its
// bounds are the Web-Mercator region the view's size shows around the centre at that zoom.
// While recording (POST /qmrecord) it writes one JSON line per tap and text entry
// ({action, widget, actionData}) to every connection on its recorder port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The test server that runs inside the app under test on a <see cref="StandInDevice"/>.
    /// </summary>
    public sealed class StandInTestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        private readonly TcpListener recorderListener = new TcpListener(IPAddress.Loopback, 0);

        private readonly ConcurrentBag<NetworkStream> recorders = new ConcurrentBag<NetworkStream>();

        private readonly List<Widget> widgets = new List<Widget>();

        private readonly object sync = new object();

        private readonly MapView map = new MapView(360, 460);

        private string orientation = "portrait";

        private bool recording;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandInTestServer"/> class and starts it on a free loopback port.
        /// </summary>
        /// <param name="targetPackage">The package of the app under test.</param>
        public StandInTestServer(string targetPackage)
        {
            this.TargetPackage = targetPackage;
            this.Build();

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.listener.Prefixes.Add($"http://127.0.0.1:{this.Port}/");
            this.listener.Start();
            _ = Task.Run(this.Serve);

            this.recorderListener.Start();
            _ = Task.Run(this.AcceptRecorders);
        }

        /// <summary>
        /// Raised when the server is stopped through <c>/kill</c>.
        /// </summary>
        public event EventHandler Killed;

        /// <summary>
        /// Gets the package of the app under test.
        /// </summary>
        public string TargetPackage { get; }

        /// <summary>
        /// Gets the loopback port the server listens on.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the loopback port recorded actions are written to.
        /// </summary>
        public int RecorderPort => ((IPEndPoint)this.recorderListener.LocalEndpoint).Port;

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.listener.Close();
                this.recorderListener.Stop();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Splits a query such as <c>all android.widget.Button id:'ok' descendant * text:'A' index:0</c> into its steps.
        /// </summary>
        private static List<(string ClassName, List<KeyValuePair<string, string>> Properties, int Index)> ParseQuery(string query)
        {
            var steps = new List<(string, List<KeyValuePair<string, string>>, int)>();

            foreach (string step in Regex.Split(query.Trim(), " descendant "))
            {
                var tokens = Regex.Matches(step, @"(\w+):'((?:\\'|[^'])*)'|(\w+):(\S+)|(\S+)").Cast<Match>().ToList();
                string className = "*";
                int index = -1;
                var properties = new List<KeyValuePair<string, string>>();

                foreach (Match token in tokens)
                {
                    if (token.Groups[5].Success)
                    {
                        if (token.Value != "all")
                        {
                            className = token.Value;
                        }

                        continue;
                    }

                    string name = token.Groups[1].Success ? token.Groups[1].Value : token.Groups[3].Value;
                    string value = token.Groups[1].Success ? token.Groups[2].Value.Replace("\\'", "'") : token.Groups[4].Value;

                    if (name == "index")
                    {
                        index = int.Parse(value);
                    }
                    else
                    {
                        properties.Add(new KeyValuePair<string, string>(name, value));
                    }
                }

                steps.Add((className, properties, index));
            }

            return steps;
        }

        private static JObject Success(JToken results = null)
        {
            var reply = new JObject { ["outcome"] = "SUCCESS" };

            if (results != null)
            {
                reply["results"] = results;
            }

            return reply;
        }

        private static JObject Command(bool success, string message)
        {
            return new JObject { ["success"] = success, ["message"] = message, ["bonusInformation"] = new JArray() };
        }

        private static JObject Command(JToken value)
        {
            JObject reply = Command(true, string.Empty);
            reply["value"] = value;
            return reply;
        }

        private static JObject Location(double latitude, double longitude)
        {
            return new JObject { ["latitude"] = latitude, ["longitude"] = longitude };
        }

        private static bool TryParse(string[] arguments, int count, out double[] values)
        {
            values = arguments.Select(a => double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
            return values.Length == count && !values.Any(double.IsNaN);
        }

        private void Build()
        {
            var root = new Widget(this, null, "android.widget.FrameLayout", null, null, 0, 0, 360, 640);
            var layout = new Widget(this, root, "android.widget.LinearLayout", "content", null, 0, 0, 360, 640);
            new Widget(this, layout, "android.widget.TextView", "title", "Hello", 0, 0, 360, 60);
            new Widget(this, layout, "android.widget.EditText", "name", string.Empty, 0, 60, 360, 60) { Editable = true };
            new Widget(this, layout, "android.widget.Button", "ok", "OK", 0, 120, 180, 60);
            new Widget(this, layout, "android.widget.Button", "cancel", "Cancel", 180, 120, 180, 60);
            new Widget(this, layout, "com.google.android.gms.maps.MapView", "map", null, 0, 180, this.map.Width, this.map.Height);
        }

        private List<Widget> Query(string query)
        {
            var steps = ParseQuery(query);
            IEnumerable<Widget> matches = null;

            foreach (var step in steps)
            {
                IEnumerable<Widget> candidates = matches == null ? this.widgets : this.widgets.Where(w => matches.Any(m => w.IsDescendantOf(m)));
                matches = candidates.Where(w => w.Matches(step.ClassName, step.Properties)).ToList();

                if (step.Index >= 0)
                {
                    matches = matches.Skip(step.Index).Take(1).ToList();
                }
            }

            return matches.ToList();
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

                string path = context.Request.Url.AbsolutePath;
                string reply;

                lock (this.sync)
                {
                    try
                    {
                        reply = this.Handle(path, body);
                    }
                    catch (Exception ex)
                    {
                        reply = new JObject { ["outcome"] = "ERROR", ["reason"] = ex.Message, ["details"] = ex.ToString() }.ToString();
                    }
                }

                StandInDevice.Answer(context, 200, reply.StartsWith("{", StringComparison.Ordinal) ? "application/json" : "text/plain", reply);

                if (path == "/kill")
                {
                    this.Dispose();
                    this.Killed?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
        }

        private string Handle(string path, string body)
        {
            // The driver posts its request as a form field json=...; control routes have no body.
            if (body.StartsWith("json=", StringComparison.Ordinal))
            {
                body = WebUtility.UrlDecode(body.Substring(5));
            }

            JObject request = body.StartsWith("{", StringComparison.Ordinal) ? JObject.Parse(body) : new JObject();

            switch (path)
            {
                case "/ready":
                case "/application-running":
                    return "true";

                case "/ping":
                    return "pong";

                case "/kill":
                    return "Stopping";

                // Reports success without launching anything, whereas a real test server starts
                // the application's activity on the device.
                case "/start-application":
                    return Success().ToString();

                case "/qmprocessinfo":
                    // The pid is fixed at 4242 here and packagepaths is always empty; on a real
                    // device the pid is the running app process's own id.
                    return new JObject { ["processname"] = this.TargetPackage, ["packagepaths"] = new JArray(), ["packagenames"] = new JArray(this.TargetPackage), ["pid"] = 4242 }.ToString();

                case "/qmrecord":
                    this.recording = true;
                    return "Started";

                case "/map":
                    return this.Map(request).ToString();

                case "/gesture":
                    return this.Gesture(request).ToString();

                case "/":
                    return this.Run((string)request["command"], (request["arguments"] as JArray)?.Values<string>().ToArray() ?? Array.Empty<string>()).ToString();

                default:
                    return new JObject { ["outcome"] = "ERROR", ["reason"] = $"No route {path}" }.ToString();
            }
        }

        private JObject Map(JObject request)
        {
            List<Widget> found = this.Query((string)request["query"] ?? "*");
            string methodName = (string)request["operation"]?["method_name"];
            JArray arguments = request["operation"]?["arguments"] as JArray ?? new JArray();

            if (arguments.Count == 0)
            {
                return Success(new JArray(found.Select(w => w.ToJson())));
            }

            if (methodName == "qmspy")
            {
                // The getters of one spy call come back as one array per widget.
                return Success(new JArray(found.Select(w => new JArray(arguments.Select(a => w.Call((string)a["method_name"], new JArray()))))));
            }

            JToken method = arguments[0];
            return method is JObject call
                ? Success(new JArray(found.Select(w => w.Call((string)call["method_name"], call["arguments"] as JArray ?? new JArray()))))
                : Success(new JArray(found.Select(w => w.Call((string)method, new JArray()))));
        }

        private JObject Gesture(JObject request)
        {
            foreach (JToken gesture in request["gestures"] ?? new JArray())
            {
                Widget widget = this.Query((string)gesture["query_string"]).FirstOrDefault();

                if (widget == null)
                {
                    return new JObject { ["outcome"] = "ERROR", ["reason"] = $"No view matches {gesture["query_string"]}" };
                }

                foreach (Widget other in this.widgets)
                {
                    other.Focused = other == widget && widget.Editable;
                }

                // Every gesture is handled as a tap on the first widget its query matches: its
                // kind and coordinates are ignored and nothing is drawn or sent to an app, unlike
                // a real test server, which performs the gesture on the screen.
                this.Record(widget, "Tap", null);
            }

            return Success();
        }

        private JObject Run(string command, string[] arguments)
        {
            Widget focused = this.widgets.FirstOrDefault(w => w.Focused);

            switch (command)
            {
                case "keyboard_enter_text":
                    if (focused == null)
                    {
                        return Command(false, "No view has the keyboard focus");
                    }

                    focused.Text += arguments.FirstOrDefault();
                    this.Record(focused, "SetProperty", focused.Text);
                    return Command(true, string.Empty);

                case "hide_soft_keyboard":
                    return Command(true, "false");

                // These three commands are accepted and do nothing in this stub, whereas on a real
                // device they send the key press, the back press or the drag to the app.
                case "press_key":
                case "go_back":
                case "drag_coordinates":
                    return Command(true, string.Empty);

                case "get_activity_name":
                    return Command(true, this.TargetPackage + ".MainActivity");

                case "get_activity_orientation":
                    return Command(true, this.orientation);

                case "set_activity_orientation":
                    // Only the string is stored, whatever it is, including null when no argument
                    // is given, and get_activity_orientation hands it back; a real activity
                    // rotates and reports its actual orientation.
                    this.orientation = arguments.FirstOrDefault();
                    return Command(true, string.Empty);

                case "get_map2_zoom":
                    return Command(this.map.Zoom);

                case "set_map2_zoom":
                    if (!TryParse(arguments, 1, out double[] zoom))
                    {
                        return Command(false, $"Not a zoom level: {string.Join(", ", arguments)}");
                    }

                    this.map.Zoom = Math.Max(MapView.MinZoom, Math.Min(MapView.MaxZoom, zoom[0]));
                    return Command(true, string.Empty);

                case "get_map2_center":
                    return Command(Location(this.map.Latitude, this.map.Longitude));

                case "set_map2_center":
                    // Latitude first, then longitude.
                    if (!TryParse(arguments, 2, out double[] center))
                    {
                        return Command(false, $"Not a latitude and longitude: {string.Join(", ", arguments)}");
                    }

                    this.map.Latitude = Math.Max(-MapView.MaxLatitude, Math.Min(MapView.MaxLatitude, center[0]));
                    this.map.Longitude = MapView.Wrap(center[1]);
                    return Command(true, string.Empty);

                case "get_map2_markers":
                    return Command(new JArray(this.map.Markers.Select(m => m.ToJson())));

                case "get_map2_bounds":
                    return Command(this.map.Bounds());

                default:
                    return Command(false, $"Unknown command {command}");
            }
        }

        private void Record(Widget widget, string action, string text)
        {
            if (!this.recording)
            {
                return;
            }

            var entry = new JObject { ["action"] = action, ["widget"] = widget.ToJson() };

            if (text != null)
            {
                entry["actionData"] = new JObject { ["PropertyName"] = "Text", ["PropertyValue"] = text };
            }

            byte[] line = Encoding.UTF8.GetBytes(entry.ToString(Newtonsoft.Json.Formatting.None) + "\n");

            foreach (NetworkStream stream in this.recorders)
            {
                try
                {
                    stream.Write(line, 0, line.Length);
                }
                catch (IOException)
                {
                }
            }
        }

        private async Task AcceptRecorders()
        {
            while (true)
            {
                try
                {
                    TcpClient client = await this.recorderListener.AcceptTcpClientAsync().ConfigureAwait(false);
                    this.recorders.Add(client.GetStream());
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The map shown by the map view: the camera's zoom and centre and the markers placed on it.
        /// </summary>
        private sealed class MapView
        {
            public const double MinZoom = 2;

            public const double MaxZoom = 21;

            public const double MaxLatitude = 85.05112878;

            // The world is one 256-pixel tile at zoom 0; the view's pixels are density-independent.
            private const double TileSize = 256;

            public MapView(int width, int height)
            {
                this.Width = width;
                this.Height = height;
                this.Markers.Add(new Marker("m0", "Harbour", "Ferry pier", 53.5438, 9.9665));
                this.Markers.Add(new Marker("m1", "Station", "Main entrance", 53.5530, 10.0069) { Draggable = true });
                this.Markers.Add(new Marker("m2", "Park", null, 53.5601, 9.9833) { Alpha = 0.5, ZIndex = 1 });
            }

            public int Width { get; }

            public int Height { get; }

            public double Zoom { get; set; } = 12;

            public double Latitude { get; set; } = 53.5511;

            public double Longitude { get; set; } = 9.9937;

            public List<Marker> Markers { get; } = new List<Marker>();

            public static double Wrap(double longitude)
            {
                return longitude - (360 * Math.Floor((longitude + 180) / 360));
            }

            /// <summary>
            /// Projects the centre to world pixels at the zoom, steps half the view each way and
            /// projects the corners back.
            /// </summary>
            public JObject Bounds()
            {
                double world = TileSize * Math.Pow(2, this.Zoom);
                double sin = Math.Sin(this.Latitude * Math.PI / 180);
                double x = (this.Longitude + 180) / 360 * world;
                double y = (0.5 - (Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI))) * world;

                double ToLatitude(double py) => Math.Atan(Math.Sinh(Math.PI * (1 - (2 * Math.Max(0, Math.Min(world, py)) / world)))) * 180 / Math.PI;
                double ToLongitude(double px) => Wrap((px / world * 360) - 180);

                return new JObject
                {
                    ["bottomLeft"] = Location(ToLatitude(y + (this.Height / 2.0)), ToLongitude(x - (this.Width / 2.0))),
                    ["topRight"] = Location(ToLatitude(y - (this.Height / 2.0)), ToLongitude(x + (this.Width / 2.0))),
                };
            }
        }

        /// <summary>
        /// One marker on the map.
        /// </summary>
        private sealed class Marker
        {
            public Marker(string id, string title, string snippet, double latitude, double longitude)
            {
                this.Id = id;
                this.Title = title;
                this.Snippet = snippet;
                this.Latitude = latitude;
                this.Longitude = longitude;
            }

            public string Id { get; }

            public string Title { get; }

            public string Snippet { get; }

            public double Latitude { get; }

            public double Longitude { get; }

            public double Alpha { get; set; } = 1;

            public double ZIndex { get; set; }

            public bool Draggable { get; set; }

            public JObject ToJson()
            {
                return new JObject
                {
                    ["id"] = this.Id,
                    ["title"] = this.Title,
                    ["snippet"] = this.Snippet,
                    ["position"] = Location(this.Latitude, this.Longitude),
                    ["alpha"] = this.Alpha,
                    ["rotation"] = 0.0,
                    ["zindex"] = this.ZIndex,
                    ["draggable"] = this.Draggable,
                    ["flat"] = false,
                    ["infoWindowShown"] = false,
                    ["visible"] = true,
                    ["tag"] = null,
                };
            }
        }

        /// <summary>
        /// One view of the widget tree.
        /// </summary>
        private sealed class Widget
        {
            private static int nextHashCode = 100000;

            private readonly Widget parent;

            private readonly int x;

            private readonly int y;

            private readonly int width;

            private readonly int height;

            public Widget(StandInTestServer server, Widget parent, string className, string id, string text, int x, int y, int width, int height)
            {
                this.parent = parent;
                this.ClassName = className;
                this.Id = id;
                this.Text = text;
                this.x = x;
                this.y = y;
                this.width = width;
                this.height = height;
                // Hash codes come from a process-wide counter starting at 100001, so they are
                // sequential and unique across servers, unlike Java's Object.hashCode, which gives
                // no such sequence.
                this.HashCode = System.Threading.Interlocked.Increment(ref nextHashCode);
                server.widgets.Add(this);
            }

            public string ClassName { get; }

            public string Id { get; }

            public string Text { get; set; }

            public int HashCode { get; }

            public bool Editable { get; set; }

            public bool Focused { get; set; }

            public bool IsDescendantOf(Widget ancestor)
            {
                for (Widget w = this.parent; w != null; w = w.parent)
                {
                    if (w == ancestor)
                    {
                        return true;
                    }
                }

                return false;
            }

            public bool Matches(string className, List<KeyValuePair<string, string>> properties)
            {
                if (className != "*" && className != this.ClassName && !this.ClassName.EndsWith("." + className, StringComparison.Ordinal))
                {
                    return false;
                }

                JObject json = this.ToJson();
                return properties.All(p => string.Equals(json.Properties().FirstOrDefault(j => string.Equals(j.Name, p.Key, StringComparison.OrdinalIgnoreCase))?.Value?.ToString(), p.Value, StringComparison.OrdinalIgnoreCase));
            }

            public JToken Call(string method, JArray arguments)
            {
                // A property name stands for its getter, as in the query language: text is getText.
                switch (method == "text" || method == "id" ? "get" + char.ToUpperInvariant(method[0]) + method.Substring(1) : method == "enabled" || method == "focused" ? "is" + char.ToUpperInvariant(method[0]) + method.Substring(1) : method)
                {
                    case "getText":
                        return this.Text;

                    case "setText":
                        this.Text = (string)arguments.FirstOrDefault() ?? string.Empty;
                        return true;

                    case "hashCode":
                        return this.HashCode;

                    case "getId":
                        return this.Id;

                    // Every widget reports true here, and ToJson likewise always gives enabled and
                    // visible true, whereas an Android View answers isEnabled and isShown from its
                    // own state.
                    case "isEnabled":
                    case "isShown":
                        return true;

                    // Only a tap on an editable widget sets Focused, so Button or TextView never
                    // report focus here, unlike Android, where focusable views can take focus.
                    case "isFocused":
                        return this.Focused;

                    default:
                        return new JObject { ["error"] = "No such method found", ["methodName"] = method, ["receiverString"] = $"{this.ClassName}@{this.HashCode:x}", ["receiverClass"] = this.ClassName };
                }
            }

            public JObject ToJson()
            {
                return new JObject
                {
                    ["id"] = this.Id,
                    ["enabled"] = true,
                    ["focused"] = this.Focused,
                    ["contentDescription"] = null,
                    ["text"] = this.Text,
                    ["visible"] = true,
                    ["checked"] = false,
                    ["tag"] = null,
                    ["description"] = $"{this.ClassName}{{{this.HashCode:x}}}",
                    ["class"] = this.ClassName,
                    ["rect"] = new JObject
                    {
                        ["x"] = this.x,
                        ["y"] = this.y,
                        ["width"] = this.width,
                        ["height"] = this.height,
                        ["center_x"] = this.x + (this.width / 2),
                        ["center_y"] = this.y + (this.height / 2),
                    },
                    ["hashCode"] = this.HashCode,
                    ["parentHashCode"] = this.parent?.HashCode ?? 0,
                    ["react_test_id"] = null,
                    ["view_tag_native_id"] = null,
                    ["classHierarchy"] = new JArray(this.ClassName, "android.view.View", "java.lang.Object"),
                };
            }
        }
    }
}
