// Stand-in for an Android device behind adb: a small device state (system properties,
// environment, installed packages, settings, files, the focused activity) and the answers of the
// shell commands the project sends. It runs no Android code: `am` and `input` commands change
// nothing, and a device-side TCP port (tcp:N of a forward) is this computer's loopback port N.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using AndroidXml;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The state of the one device an <see cref="AdbHost"/> presents, and its shell.
    /// </summary>
    public sealed partial class StandInDevice
    {
        /// <summary>
        /// The mode bits of a directory (S_IFDIR | 0755).
        /// </summary>
        private const int DirectoryMode = 0x4000 | 493;

        private readonly ConcurrentDictionary<string, (byte[] Data, int Mode, int Time)> files = new ConcurrentDictionary<string, (byte[], int, int)>();

        private readonly ConcurrentDictionary<string, bool> directories = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// The activity (or, for an instrumented app, the package) started last, which has the focus.
        /// </summary>
        private string focused;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandInDevice"/> class.
        /// </summary>
        /// <param name="serial">The serial number the device reports.</param>
        public StandInDevice(string serial = "standin-0001")
        {
            this.Serial = serial;

            this.Properties = new ConcurrentDictionary<string, string>(new Dictionary<string, string>()
            {
                { "ro.serialno", serial },
                { "ro.product.cpu.abi", "x86_64" },
                { "ro.product.cpu.abilist", "x86_64,x86" },
                { "ro.build.version.sdk", "30" },
                { "ro.build.version.release", "11" },
                { "ro.product.manufacturer", "Dalrilor" },
                { "ro.product.model", this.Model },
                { "ro.product.name", this.Product },
                { "sys.boot_completed", "1" },
                { "dev.bootcomplete", "1" },
                { "init.svc.bootanim", "stopped" },
            });

            foreach (string directory in new[] { "/", "/data", "/data/app", "/data/data", "/data/local", "/data/local/tmp", "/sdcard", "/system", "/system/bin" })
            {
                this.directories[directory] = true;
            }

            this.Packages[StfPackage] = $"/data/app/{StfPackage}-1/base.apk";

            // The hash tools the provider probes for with STAT.
            foreach (string tool in new[] { "md5sum", "sha1sum" })
            {
                this.files[$"/system/bin/{tool}"] = (Array.Empty<byte>(), 0x8000 | 493, 0);
            }
        }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        public string Serial { get; }

        /// <summary>
        /// Gets the model name of the device.
        /// </summary>
        public string Model { get; } = "StandIn";

        /// <summary>
        /// Gets the product name of the device.
        /// </summary>
        public string Product { get; } = "standin";

        /// <summary>
        /// Gets the width of the screen, in pixels.
        /// </summary>
        public int Width { get; } = 360;

        /// <summary>
        /// Gets the height of the screen, in pixels.
        /// </summary>
        public int Height { get; } = 640;

        /// <summary>
        /// Gets the system properties (<c>getprop</c>).
        /// </summary>
        public ConcurrentDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets the installed packages: package name to APK path.
        /// </summary>
        public ConcurrentDictionary<string, string> Packages { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gets the settings (<c>settings put</c>), keyed by <c>namespace/name</c>.
        /// </summary>
        public ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gets the reverse forwards: device-side socket to host-side socket.
        /// </summary>
        public ConcurrentDictionary<string, string> ReverseForwards { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gets the mode, size and modification time of a file, or zeros when there is none.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>The mode, size and time, as the sync STAT reply carries them.</returns>
        public (int Mode, int Size, int Time) Stat(string path)
        {
            path = Normalize(path);

            if (this.files.TryGetValue(path, out var file))
            {
                return (file.Mode, file.Data.Length, file.Time);
            }

            // A directory always reports size 4096 and time 0 in this stub; on a real device its
            // size and modification time come from the file system.
            return this.directories.ContainsKey(path) ? (DirectoryMode, 4096, 0) : (0, 0, 0);
        }

        /// <summary>
        /// Stores a file, creating its parent directories.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="data">The contents.</param>
        /// <param name="mode">The permission bits.</param>
        /// <param name="time">The modification time, in seconds since 1970.</param>
        public void WriteFile(string path, byte[] data, int mode, int time)
        {
            path = Normalize(path);
            this.CreateDirectory(Path.GetDirectoryName(path));
            // Only the low twelve permission bits are kept and the regular-file bit is always set,
            // so a caller cannot store any other file type, unlike a real device.
            this.files[path] = (data, 0x8000 | (mode & 0xFFF), time);
        }

        /// <summary>
        /// Reads a file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>The contents, or <c>null</c> when there is no such file.</returns>
        public byte[] ReadFile(string path)
        {
            return this.files.TryGetValue(Normalize(path), out var file) ? file.Data : null;
        }

        /// <summary>
        /// Connects a forwarded connection to a device-side socket: <c>tcp:N</c> is the loopback
        /// port N of this computer; <c>localabstract:</c> sockets are those of the running
        /// programs (StandInPrograms.cs); a connection to another socket is closed, as adb does.
        /// </summary>
        /// <param name="client">The forwarded connection.</param>
        /// <param name="remote">The device-side socket.</param>
        public void ConnectSocket(TcpClient client, string remote)
        {
            using (client)
            {
                remote = this.Resolve(remote);

                if (!remote.StartsWith("tcp:", StringComparison.Ordinal))
                {
                    this.ConnectLocalSocket(client.GetStream(), remote);
                    return;
                }

                try
                {
                    using (var target = new TcpClient())
                    {
                        target.Connect(IPAddress.Loopback, this.LoopbackPort(int.Parse(remote.Substring(4), CultureInfo.InvariantCulture)));
                        var up = client.GetStream().CopyToAsync(target.GetStream());
                        var down = target.GetStream().CopyToAsync(client.GetStream());
                        System.Threading.Tasks.Task.WaitAny(up, down);
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is IOException || ex is AggregateException)
                {
                }
            }
        }

        /// <summary>
        /// Runs a shell command against the device state.
        /// </summary>
        /// <param name="command">The command line.</param>
        /// <returns>What the command prints.</returns>
        public string Shell(string command)
        {
            string redirect = null;
            // Only a redirect written as " > " with spaces is recognised, and the output file is
            // always written with mode 0644; a real shell also parses other redirect forms and
            // applies its umask.
            int arrow = command.IndexOf(" > ", StringComparison.Ordinal);

            if (arrow > 0)
            {
                redirect = Unquote(command.Substring(arrow + 3).Trim());
                command = command.Substring(0, arrow);
            }

            string output = this.Run(command.Trim());

            if (redirect != null)
            {
                this.WriteFile(redirect, Encoding.UTF8.GetBytes(output), 420, Now());
                return string.Empty;
            }

            return output;
        }

        /// <summary>
        /// The next request to a device-side HTTP server of the stand-in, or null once its listener
        /// is closed.
        /// </summary>
        internal static async Task<HttpListenerContext> Accept(HttpListener listener)
        {
            try
            {
                return await listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a device-side HTTP server's reply and closes the response.
        /// </summary>
        internal static void Answer(HttpListenerContext context, int statusCode, string contentType, string reply)
        {
            byte[] data = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Normalize(string path)
        {
            path = path.Replace("//", "/");
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        private static string Unquote(string value)
        {
            return value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' ? value.Substring(1, value.Length - 2) : value;
        }

        private static List<string> Split(string command)
        {
            // Quotes are simply trimmed from each word and backslash escapes are not handled,
            // unlike a real sh, which also expands variables and globs.
            return Regex.Matches(command, "'[^']*'|\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('\'', '"')).ToList();
        }

        private static string Hash(HashAlgorithm algorithm, byte[] data)
        {
            using (algorithm)
            {
                return Convert.ToHexString(algorithm.ComputeHash(data)).ToLowerInvariant();
            }
        }

        private void CreateDirectory(string path)
        {
            for (string directory = Normalize(path); !string.IsNullOrEmpty(directory); directory = Path.GetDirectoryName(directory))
            {
                this.directories[directory] = true;
            }
        }

        private void Remove(string path, bool recursive)
        {
            path = Normalize(path);
            this.files.TryRemove(path, out _);

            if (recursive)
            {
                foreach (string key in this.files.Keys.Where(k => k.StartsWith(path + "/", StringComparison.Ordinal)))
                {
                    this.files.TryRemove(key, out _);
                }

                foreach (string key in this.directories.Keys.Where(k => k == path || k.StartsWith(path + "/", StringComparison.Ordinal)))
                {
                    this.directories.TryRemove(key, out _);
                }
            }
        }

        private string Run(string command)
        {
            string started = this.StartProgram(command);

            if (started != null)
            {
                return started;
            }

            // This pipeline is matched only as this exact string and always answers orientation 0;
            // grep does not run.
            if (command == "dumpsys input | grep SurfaceOrientation")
            {
                return "    SurfaceOrientation: 0\n";
            }

            List<string> args = Split(command);
            string tool = args.Count == 0 ? string.Empty : Path.GetFileName(args[0]);
            string last = args.Count > 1 ? args[args.Count - 1] : null;

            switch (tool)
            {
                case "getprop":
                    return args.Count > 1
                        ? (this.Properties.TryGetValue(args[1], out string value) ? value : string.Empty) + "\n"
                        : string.Concat(this.Properties.OrderBy(p => p.Key).Select(p => $"[{p.Key}]: [{p.Value}]\n"));

                case "printenv":
                    return "ANDROID_DATA=/data\nANDROID_ROOT=/system\nEXTERNAL_STORAGE=/sdcard\nPATH=/sbin:/system/bin\n";

                case "dumpsys":
                    return this.Dumpsys(args);

                case "pm":
                    return this.PackageManager(args);

                // A missing path prints nothing here, where a real rm reports "No such file or
                // directory"; without -r a directory entry is left alone and no error is printed.
                case "rm":
                    this.Remove(last, args.Contains("-r"));
                    return string.Empty;

                case "mkdir":
                    this.CreateDirectory(last);
                    return string.Empty;

                case "chmod":
                    if (this.files.TryGetValue(Normalize(last), out var file))
                    {
                        // The mode is parsed only as octal digits, so a symbolic mode such as u+x
                        // makes Convert.ToInt32 throw, where the device's chmod accepts it.
                        this.files[Normalize(last)] = (file.Data, 0x8000 | Convert.ToInt32(args[1], 8), file.Time);
                    }

                    return string.Empty;

                case "cp":
                    byte[] source = this.ReadFile(args[1]);

                    if (source == null)
                    {
                        return $"cp: {args[1]}: No such file or directory\n";
                    }

                    this.WriteFile(args[2], source, 420, Now());
                    return string.Empty;

                case "cat":
                    return this.Cat(args);

                case "md5sum":
                case "md5":
                case "sha1sum":
                case "sha1":
                    byte[] data = this.ReadFile(last);

                    if (data == null)
                    {
                        return $"{tool}: {last}: No such file or directory\n";
                    }

                    return $"{Hash(tool.StartsWith("md5", StringComparison.Ordinal) ? MD5.Create() : SHA1.Create(), data)}  {last}\n";

                case "screencap":
                    // The stub always writes a fixed PNG of Width by Height to the last argument,
                    // whatever flags are given.
                    this.WriteFile(last, StandInScreen.Png(this.Width, this.Height), 420, Now());
                    return string.Empty;

                case "settings":
                    return this.SettingsCommand(args);

                case "ls":
                    // Only stored files are listed, not subdirectories, and the path is compared
                    // without normalising; a real ls also lists directories.
                    return last == "/sys/class/net" ? "lo\nwlan0\n" : string.Join("\n", this.files.Keys.Where(k => Path.GetDirectoryName(k) == last).Select(Path.GetFileName)) + "\n";

                // The stub always prints only the header row, with no connections.
                case "netstat":
                    return "Proto Recv-Q Send-Q Local Address           Foreign Address         State\n";

                case "am":
                    return args.Count > 1 && args[1] == "start" ? this.StartActivity(args) : this.ActivityManager(args);

                case "input":
                    return this.Input(args);

                // No process is signalled here, unlike a real kill.
                case "kill":
                    return string.Empty;

                default:
                    return $"/system/bin/sh: {tool}: not found\n";
            }
        }

        private string Dumpsys(List<string> args)
        {
            switch (args.Count > 1 ? args[1] : string.Empty)
            {
                case "window" when args.Count > 2 && args[2] == "windows":
                    // The hexadecimal token is the .NET string hash, which varies between runs,
                    // not the token of a real activity record.
                    return $"WINDOW MANAGER WINDOWS (dumpsys window windows)\n  mFocusedApp={(this.focused == null ? "null" : $"ActivityRecord{{{this.focused.GetHashCode():x8} u0 {this.focused} t1}}")}\n";

                case "window":
                    return $"WINDOW MANAGER DISPLAY CONTENTS (dumpsys window displays)\n  Display: mDisplayId=0\n    init={this.Width}x{this.Height} 320dpi cur={this.Width}x{this.Height} app={this.Width}x{this.Height}\n";

                case "package":
                    return args.Count > 2 && this.Packages.ContainsKey(args[2])
                        ? $"Packages:\n  Package [{args[2]}]:\n    versionCode=1 minSdk=21 targetSdk=30\n    versionName=1.0\n"
                        : string.Empty;

                case "battery":
                    return "Current Battery Service state:\n  AC powered: true\n  status: 2\n  health: 2\n  present: true\n  level: 100\n  scale: 100\n  voltage: 5000\n  temperature: 250\n  technology: Li-ion\n";

                case "diskstats":
                    return "Latency: 1ms [512B Data Write]\nData-Free: 1048576K / 4194304K total = 25% free\nCache-Free: 0K / 0K total = 0% free\nSystem-Free: 0K / 1048576K total = 0% free\n";

                default:
                    return string.Empty;
            }
        }

        private string PackageManager(List<string> args)
        {
            string verb = args.Count > 1 ? args[1] : string.Empty;
            string last = args[args.Count - 1];

            switch (verb)
            {
                case "list":
                    // All packages of the stand-in count as third-party ones (-3).
                    return string.Concat(this.Packages.OrderBy(p => p.Key).Select(p => args.Contains("-f") ? $"package:{p.Value}={p.Key}\n" : $"package:{p.Key}\n"));

                case "path":
                    return this.Packages.TryGetValue(last, out string path) ? $"package:{path}\n" : string.Empty;

                case "install":
                    byte[] apk = this.ReadFile(last);

                    if (apk == null)
                    {
                        return $"Failure [INSTALL_FAILED_INVALID_URI]\n";
                    }

                    string packageName = ReadPackageName(apk) ?? Path.GetFileNameWithoutExtension(last);

                    if (this.Packages.ContainsKey(packageName) && !args.Contains("-r"))
                    {
                        return "Failure [INSTALL_FAILED_ALREADY_EXISTS]\n";
                    }

                    string apkPath = $"/data/app/{packageName}-1/base.apk";
                    this.WriteFile(apkPath, apk, 420, Now());
                    this.CreateDirectory($"/data/data/{packageName}");
                    this.Packages[packageName] = apkPath;
                    return "Success\n";

                case "uninstall":
                    if (!this.Packages.TryRemove(last, out string removed))
                    {
                        return "Failure [DELETE_FAILED_INTERNAL_ERROR]\n";
                    }

                    this.Remove(Path.GetDirectoryName(removed), true);

                    if (!args.Contains("-k"))
                    {
                        this.Remove($"/data/data/{last}", true);
                    }

                    return "Success\n";

                case "clear":
                    // Success is reported without deleting the app's data directory, which a real
                    // pm clear removes.
                    return this.Packages.ContainsKey(last) ? "Success\n" : "Failed\n";

                case "grant":
                    // Permission grants are accepted silently and stored nowhere.
                    return string.Empty;

                default:
                    return $"Unknown command: {verb}\n";
            }
        }

        private string SettingsCommand(List<string> args)
        {
            string verb = args.Count > 1 ? args[1] : string.Empty;
            string domain = args.Count > 2 ? args[2] : string.Empty;

            switch (verb)
            {
                case "put":
                    this.Settings[$"{domain}/{args[3]}"] = args.Count > 4 ? args[4] : string.Empty;
                    return string.Empty;

                case "get":
                    return (this.Settings.TryGetValue($"{domain}/{args[3]}", out string value) ? value : "null") + "\n";

                case "list":
                    return string.Concat(this.Settings.Where(s => s.Key.StartsWith(domain + "/", StringComparison.Ordinal)).Select(s => $"{s.Key.Substring(domain.Length + 1)}={s.Value}\n"));

                default:
                    return string.Empty;
            }
        }

        private string Cat(List<string> args)
        {
            string path = args.Count > 1 ? args[1] : string.Empty;

            switch (path)
            {
                // The glob is matched as a literal argument, and the stub always lists the same
                // two processes.
                case "/proc/[0-9]*/stat":
                    return "1 (init) S 0 1 1 0 -1 4194560\n100 (system_server) S 1 100 0 0 -1 1077952832\n";

                case "/proc/net/unix":
                    return "Num       RefCount Protocol Flags    Type St Inode Path\n" + this.UnixSockets();

                case "/proc/net/xt_qtaguid/stats":
                    return "idx iface acct_tag_hex uid_tag_int cnt_set rx_bytes rx_packets tx_bytes tx_packets rx_tcp_bytes rx_tcp_packets rx_udp_bytes rx_udp_packets rx_other_bytes rx_other_packets tx_tcp_bytes tx_tcp_packets tx_udp_bytes tx_udp_packets tx_other_bytes tx_other_packets\n";

                case "/proc/1/cmdline":
                    return "/init\0";

                case "/proc/100/cmdline":
                    return "system_server\0";
            }

            byte[] data = this.ReadFile(path);
            return data == null ? $"cat: {path}: No such file or directory\n" : Encoding.UTF8.GetString(data);
        }

        private static string ReadPackageName(byte[] apk)
        {
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(apk), ZipArchiveMode.Read))
                {
                    var entry = archive.GetEntry("AndroidManifest.xml");

                    if (entry == null)
                    {
                        return null;
                    }

                    using (var stream = new MemoryStream())
                    {
                        using (var entryStream = entry.Open())
                        {
                            entryStream.CopyTo(stream);
                        }

                        stream.Position = 0;
                        return XDocument.Load(new AndroidXmlReader(stream)).Root?.Attribute("package")?.Value;
                    }
                }
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is IOException || ex is System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
