// Stand-in for an iOS device: the state the device's services work on — its lockdown values,
// installed apps, the media file tree that AFC sees, the syslog and the screen.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Claunia.PropertyList;

namespace iOSDevice
{
    /// <summary>
    /// An app installed on the stand-in device.
    /// </summary>
    public class InstalledApp
    {
        /// <summary>
        /// Gets or sets the Info.plist of the app, with the installation keys added.
        /// </summary>
        public NSDictionary Info { get; set; }

        /// <summary>
        /// Gets or sets the files of the app bundle, by path inside the bundle.
        /// </summary>
        public Dictionary<string, byte[]> Files { get; set; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Gets the bundle identifier.
        /// </summary>
        public string BundleId => Info["CFBundleIdentifier"].ToString();

        /// <summary>
        /// Gets or sets the name of the bundle folder, e.g. <c>App.app</c>.
        /// </summary>
        public string BundleName { get; set; }
    }

    /// <summary>
    /// The state of the stand-in device. All members lock on the instance.
    /// </summary>
    public class DeviceState
    {
        private readonly List<string> syslog = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceState"/> class: one device with a
        /// system app and a user app installed.
        /// </summary>
        public DeviceState()
        {
            this.Values = new Dictionary<string, object>
            {
                ["DeviceName"] = "Stand-in iPhone",
                ["DeviceClass"] = "iPhone",
                ["ProductName"] = "iPhone OS",
                ["ProductType"] = "iPhone10,4",
                ["ProductVersion"] = "14.4",
                ["BuildVersion"] = "18D52",
                ["CPUArchitecture"] = "arm64",
                ["HardwareModel"] = "D201AP",
                ["UniqueDeviceID"] = this.Udid,
                ["SerialNumber"] = "F17STANDIN01",
                ["WiFiAddress"] = "a4:d1:8c:00:00:01",
                ["ActivationState"] = "Activated",
                ["PasswordProtected"] = false,
                ["TimeZone"] = "Europe/Brussels",
            };

            this.Domains = new Dictionary<string, Dictionary<string, object>>
            {
                ["com.apple.mobile.iTunes"] = new Dictionary<string, object> { ["ScreenWidth"] = 750, ["ScreenHeight"] = 1334, ["ScreenScaleFactor"] = 2.0 },
                ["com.apple.mobile.battery"] = new Dictionary<string, object> { ["BatteryCurrentCapacity"] = 87, ["BatteryIsCharging"] = true, ["ExternalConnected"] = true },
                ["com.apple.disk_usage"] = new Dictionary<string, object> { ["TotalDiskCapacity"] = 64000000000L, ["AmountDataAvailable"] = 21000000000L },
            };

            foreach (var directory in new[] { string.Empty, "PublicStaging", "ApplicationArchives", "DCIM", "Downloads" })
            {
                this.Directories.Add(directory);
            }

            this.AddApp(CreateApp("com.apple.mobilesafari", "MobileSafari", "Safari", "14.4", "System"));
            this.AddApp(CreateApp("com.example.standin", "StandIn", "Stand-in App", "1.2", "User"));
            this.Screen = Png.Create(750, 1334);
            this.Log("kernel", "stand-in device booted");
        }

        /// <summary>
        /// Raised with each new syslog line.
        /// </summary>
        public event EventHandler<string> SyslogLine;

        /// <summary>
        /// Gets the UDID of the device.
        /// </summary>
        public string Udid { get; } = "5a1b2c3d4e5f60718293a4b5c6d7e8f901234567";

        /// <summary>
        /// Gets the usbmuxd ID of the device.
        /// </summary>
        public int DeviceId { get; } = 1;

        /// <summary>
        /// Gets the values of the global lockdown domain.
        /// </summary>
        public Dictionary<string, object> Values { get; }

        /// <summary>
        /// Gets the other lockdown domains.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> Domains { get; }

        /// <summary>
        /// Gets the installed apps by bundle identifier.
        /// </summary>
        public Dictionary<string, InstalledApp> Apps { get; } = new Dictionary<string, InstalledApp>();

        /// <summary>
        /// Gets the files of the media tree AFC serves, by path relative to its root.
        /// </summary>
        public SortedDictionary<string, byte[]> Files { get; } = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

        /// <summary>
        /// Gets the directories of the media tree.
        /// </summary>
        public HashSet<string> Directories { get; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Gets or sets the screen, a PNG image.
        /// </summary>
        public byte[] Screen { get; set; }

        /// <summary>
        /// Gets or sets the interface orientation springboard reports (1 is portrait).
        /// </summary>
        public int Orientation { get; set; } = 1;

        /// <summary>
        /// Gets or sets the signature of the mounted developer disk image; <see langword="null"/>
        /// while none is mounted.
        /// </summary>
        public byte[] MountedImageSignature { get; set; }

        /// <summary>
        /// Normalizes an AFC path: no leading, trailing or double slashes.
        /// </summary>
        public static string Normalize(string path)
        {
            return string.Join("/", (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Gets the syslog lines so far.
        /// </summary>
        public string[] GetSyslog()
        {
            lock (this)
            {
                return this.syslog.ToArray();
            }
        }

        /// <summary>
        /// Adds a syslog line in the device's format.
        /// </summary>
        public void Log(string process, string message)
        {
            string line = $"{DateTime.Now:MMM dd HH:mm:ss} StandIn {process}[{Math.Abs(process.GetHashCode() % 900) + 100}] <Notice>: {message}\n";

            lock (this)
            {
                this.syslog.Add(line);
            }

            this.SyslogLine?.Invoke(this, line);
        }

        /// <summary>
        /// Installs an app from an IPA (a zip with <c>Payload/Name.app/</c>).
        /// </summary>
        public InstalledApp InstallIpa(byte[] ipa)
        {
            var app = new InstalledApp();

            using (var archive = new ZipArchive(new MemoryStream(ipa), ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries.Where(e => e.FullName.StartsWith("Payload/", StringComparison.Ordinal) && !e.FullName.EndsWith("/", StringComparison.Ordinal)))
                {
                    string[] parts = entry.FullName.Split('/', 3);
                    if (parts.Length < 3 || !parts[1].EndsWith(".app", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    app.BundleName = parts[1];
                    using (var data = new MemoryStream())
                    using (var stream = entry.Open())
                    {
                        stream.CopyTo(data);
                        app.Files[parts[2]] = data.ToArray();
                    }
                }
            }

            if (!app.Files.TryGetValue("Info.plist", out byte[] info))
            {
                throw new InvalidDataException("The package has no Payload/*.app/Info.plist.");
            }

            app.Info = (NSDictionary)PropertyListParser.Parse(info);
            app.Info["ApplicationType"] = new NSString("User");
            this.AddApp(app);
            return app;
        }

        /// <summary>
        /// Writes an app as an IPA.
        /// </summary>
        public static byte[] ToIpa(InstalledApp app)
        {
            using (var data = new MemoryStream())
            {
                using (var archive = new ZipArchive(data, ZipArchiveMode.Create, leaveOpen: true))
                {
                    // The device's archives hold the folder entries too.
                    archive.CreateEntry("Payload/");
                    archive.CreateEntry($"Payload/{app.BundleName}/");

                    foreach (var file in app.Files)
                    {
                        using (var stream = archive.CreateEntry($"Payload/{app.BundleName}/{file.Key}").Open())
                        {
                            stream.Write(file.Value, 0, file.Value.Length);
                        }
                    }
                }

                return data.ToArray();
            }
        }

        /// <summary>
        /// Adds an app, replacing one with the same bundle identifier, and sets its paths.
        /// </summary>
        public void AddApp(InstalledApp app)
        {
            string id = Guid.NewGuid().ToString().ToUpperInvariant();
            app.Info["Path"] = new NSString($"/private/var/containers/Bundle/Application/{id}/{app.BundleName}");
            app.Info["Container"] = new NSString($"/private/var/mobile/Containers/Data/Application/{id}");

            lock (this)
            {
                this.Apps[app.BundleId] = app;
            }
        }

        private static InstalledApp CreateApp(string bundleId, string executable, string displayName, string version, string type)
        {
            var info = new NSDictionary
            {
                { "CFBundleIdentifier", bundleId },
                { "CFBundleExecutable", executable },
                { "CFBundleName", executable },
                { "CFBundleDisplayName", displayName },
                { "CFBundleVersion", version },
                { "CFBundleShortVersionString", version },
                { "CFBundlePackageType", "APPL" },
                { "MinimumOSVersion", "12.0" },
            };

            var app = new InstalledApp { BundleName = executable + ".app" };
            app.Files["Info.plist"] = Encoding.UTF8.GetBytes(info.ToXmlPropertyList());
            // The executable is a thin arm64 Mach-O header without load commands.
            byte[] machO = new byte[32];
            BinaryPrimitives.WriteUInt32LittleEndian(machO, 0xfeedfacf);
            BinaryPrimitives.WriteUInt32LittleEndian(machO.AsSpan(4), 0x0100000c);
            BinaryPrimitives.WriteUInt32LittleEndian(machO.AsSpan(12), 2);
            app.Files[executable] = machO;
            app.Info = (NSDictionary)PropertyListParser.Parse(app.Files["Info.plist"]);
            app.Info["ApplicationType"] = new NSString(type);
            return app;
        }
    }
}
