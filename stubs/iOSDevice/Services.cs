// Stand-in for an iOS device: lockdownd and the plist services it starts (installation proxy, image
// mounter, screenshot, springboard, syslog relay, diagnostics relay; AFC is in Afc.cs, instruments in Instruments.cs, testmanagerd in TestManager.cs), each working
// on the stand-in's DeviceState. TLS is off: lockdown replies EnableSessionSSL and EnableServiceSSL
// false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;

namespace iOSDevice
{
    /// <summary>
    /// Serves the device ports.
    /// </summary>
    internal static class Services
    {
        private static readonly HashSet<string> Known = new HashSet<string>
        {
            "com.apple.afc", "com.apple.crashreportcopymobile", "com.apple.mobile.installation_proxy", "com.apple.mobile.mobile_image_mounter",
            "com.apple.mobile.screenshotr", "com.apple.springboardservices", "com.apple.syslog_relay", "com.apple.mobile.diagnostics_relay",
        };

        /// <summary>
        /// Serves <paramref name="service"/> on a connection until it closes.
        /// </summary>
        public static Task Serve(DeviceStandIn standIn, string service, Stream stream, CancellationToken cancellationToken)
        {
            switch (service)
            {
                case "com.apple.mobile.lockdown":
                    return Lockdown(standIn, stream, cancellationToken);
                case "com.apple.afc":
                    return new Afc(standIn.State, string.Empty).Serve(stream, cancellationToken);
                case "device agent":
                    return standIn.Agent.Serve(stream, cancellationToken);
                case "in-app test server":
                    return standIn.TestServer.Serve(stream, cancellationToken);
                case "com.apple.crashreportcopymobile":
                    return new Afc(standIn.State, "CrashReports").Serve(stream, cancellationToken);
                case "com.apple.mobile.installation_proxy":
                    return InstallationProxy(standIn.State, stream, cancellationToken);
                case "com.apple.mobile.mobile_image_mounter":
                    return ImageMounter(standIn.State, stream, cancellationToken);
                case "com.apple.mobile.screenshotr":
                    return Screenshot(standIn.State, stream, cancellationToken);
                case "com.apple.springboardservices":
                    return SpringBoard(standIn.State, stream, cancellationToken);
                case "com.apple.syslog_relay":
                    return Syslog(standIn.State, stream, cancellationToken);
                case "com.apple.mobile.diagnostics_relay":
                    return Diagnostics(standIn, stream, cancellationToken);
                case var name when Instruments.ServiceNames.Contains(name):
                    return Instruments.Serve(standIn, stream, cancellationToken);
                case var name when TestManager.ServiceNames.Contains(name):
                    return TestManager.Serve(standIn, stream, cancellationToken);
                default:
                    return Task.CompletedTask;
            }
        }

        private static string GetString(NSDictionary dict, string key)
        {
            return dict?.ObjectForKey(key)?.ToString();
        }

        private static async Task Lockdown(DeviceStandIn standIn, Stream stream, CancellationToken cancellationToken)
        {
            string session = null;
            var state = standIn.State;

            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSDictionary request)
            {
                string name = GetString(request, "Request");
                var reply = new NSDictionary { { "Request", name } };

                switch (name)
                {
                    case "QueryType":
                        reply.Add("Type", "com.apple.mobile.lockdown");
                        break;

                    case "GetValue":
                    case "SetValue":
                        string domain = GetString(request, "Domain");
                        string key = GetString(request, "Key");
                        Dictionary<string, object> values;

                        lock (state)
                        {
                            values = domain == null ? state.Values : state.Domains.TryGetValue(domain, out var d) ? d : null;
                            if (values == null && name == "SetValue")
                            {
                                values = state.Domains[domain] = new Dictionary<string, object>();
                            }
                        }

                        if (domain != null)
                        {
                            reply.Add("Domain", domain);
                        }

                        if (key != null)
                        {
                            reply.Add("Key", key);
                        }

                        lock (state)
                        {
                            if (name == "SetValue")
                            {
                                values[key] = request.ObjectForKey("Value").ToObject();
                            }
                            else if (values == null || (key != null && !values.ContainsKey(key)))
                            {
                                reply.Add("Error", "MissingValue");
                            }
                            else
                            {
                                reply.Add("Value", key == null ? NSObject.Wrap(values) : NSObject.Wrap(values[key]));
                            }
                        }

                        break;

                    case "StartSession":
                        if (GetString(request, "HostID") != standIn.HostId)
                        {
                            reply.Add("Error", "InvalidHostID");
                            break;
                        }

                        session = Guid.NewGuid().ToString().ToUpperInvariant();
                        reply.Add("SessionID", session);
                        reply.Add("EnableSessionSSL", false);
                        break;

                    case "StopSession":
                        session = null;
                        break;

                    case "StartService":
                        string service = GetString(request, "Service");
                        if (session == null)
                        {
                            reply.Add("Error", "NoRunningSession");
                        }
                        else if (!Known.Contains(service) && !Instruments.ServiceNames.Contains(service) && !TestManager.ServiceNames.Contains(service))
                        {
                            reply.Add("Error", "InvalidService");
                        }
                        else
                        {
                            reply.Add("Service", service);
                            reply.Add("Port", standIn.StartService(service));
                            reply.Add("EnableServiceSSL", false);
                        }

                        break;

                    case "Goodbye":
                        DeviceStandIn.WritePlist(stream, reply);
                        return;

                    // Pairing requests such as Pair and ValidatePair also fall through to here and
                    // get InvalidRequest, unlike lockdownd, which handles pairing.
                    default:
                        reply.Add("Error", "InvalidRequest");
                        break;
                }

                DeviceStandIn.WritePlist(stream, reply);
            }
        }

        private static async Task InstallationProxy(DeviceState state, Stream stream, CancellationToken cancellationToken)
        {
            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSDictionary request)
            {
                // The ReturnAttributes entry of ClientOptions is ignored, so Browse and Lookup
                // give each app's whole Info dictionary, whereas installation_proxy returns only
                // the requested keys.
                var options = request.ObjectForKey("ClientOptions") as NSDictionary;
                string type = GetString(options, "ApplicationType") ?? "Any";
                string id = GetString(request, "ApplicationIdentifier");
                InstalledApp[] apps;

                lock (state)
                {
                    apps = state.Apps.Values.Where(a => type == "Any" || GetString(a.Info, "ApplicationType") == type).ToArray();
                }

                switch (GetString(request, "Command"))
                {
                    case "Browse":
                        DeviceStandIn.WritePlist(stream, new NSDictionary
                        {
                            { "Status", "BrowsingApplications" },
                            { "CurrentIndex", 0 },
                            { "CurrentAmount", apps.Length },
                            { "Total", apps.Length },
                            { "CurrentList", new NSArray(apps.Select(a => (NSObject)a.Info).ToArray()) },
                        });
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        break;

                    case "Lookup":
                        var ids = (options?.ObjectForKey("BundleIDs") as NSArray)?.Select(i => i.ToString()).ToArray();
                        var result = new NSDictionary();
                        foreach (var app in apps.Where(a => ids == null || ids.Contains(a.BundleId)))
                        {
                            result.Add(app.BundleId, app.Info);
                        }

                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "LookupResult", result }, { "Status", "Complete" } });
                        break;

                    case "Install":
                    case "Upgrade":
                        string path = DeviceState.Normalize(GetString(request, "PackagePath"));
                        try
                        {
                            InstalledApp installed;
                            lock (state)
                            {
                                installed = state.Files.TryGetValue(path, out byte[] ipa) ? state.InstallIpa(ipa) : InstallFolder(state, path);
                            }

                            foreach (var (status, percent) in new[] { ("CreatingStagingDirectory", 5), ("ExtractingPackage", 15), ("InspectingPackage", 20), ("PreflightingApplication", 30), ("VerifyingApplication", 40), ("CreatingContainer", 50), ("InstallingApplication", 60), ("PostflightingApplication", 70), ("SandboxingApplication", 80), ("GeneratingApplicationMap", 90) })
                            {
                                DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", status }, { "PercentComplete", percent } });
                            }

                            state.Log("installd", $"Installed {installed.BundleId} from {path}");
                            DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        }
                        catch (Exception ex) when (ex is InvalidDataException || ex is FileNotFoundException)
                        {
                            state.Log("installd", $"Install of {path} failed: {ex.Message}");
                            DeviceStandIn.WritePlist(stream, new NSDictionary { { "Error", "PackageInspectionFailed" }, { "ErrorDescription", ex.Message } });
                        }

                        break;

                    case "Uninstall":
                        lock (state)
                        {
                            state.Apps.Remove(id);
                        }

                        state.Log("installd", $"Uninstalled {id}");
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "RemovingApplication" }, { "PercentComplete", 50 } });
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        break;

                    case "Archive":
                        InstalledApp archived;
                        lock (state)
                        {
                            state.Apps.TryGetValue(id ?? string.Empty, out archived);
                            if (archived != null)
                            {
                                state.Files[$"ApplicationArchives/{id}.zip"] = DeviceState.ToIpa(archived);
                            }
                        }

                        DeviceStandIn.WritePlist(stream, archived == null
                            ? new NSDictionary { { "Error", "APIInternalError" }, { "ErrorDescription", $"No app {id} is installed." } }
                            : new NSDictionary { { "Status", "Complete" } });
                        break;

                    case "RemoveArchive":
                        lock (state)
                        {
                            state.Files.Remove($"ApplicationArchives/{id}.zip");
                        }

                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        break;

                    default:
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Error", "UnknownCommand" } });
                        break;
                }
            }
        }

        private static InstalledApp InstallFolder(DeviceState state, string path)
        {
            if (!state.Directories.Contains(path))
            {
                throw new FileNotFoundException($"{path} does not exist.");
            }

            var app = new InstalledApp { BundleName = path.Split('/').Last() };
            foreach (var file in state.Files.Where(f => f.Key.StartsWith(path + "/", StringComparison.Ordinal)))
            {
                app.Files[file.Key.Substring(path.Length + 1)] = file.Value;
            }

            if (!app.Files.TryGetValue("Info.plist", out byte[] info))
            {
                throw new InvalidDataException($"{path} has no Info.plist.");
            }

            app.Info = (NSDictionary)PropertyListParser.Parse(info);
            app.Info["ApplicationType"] = new NSString("User");
            if (!app.BundleName.EndsWith(".app", StringComparison.Ordinal))
            {
                app.BundleName = GetString(app.Info, "CFBundleExecutable") + ".app";
            }

            state.AddApp(app);
            return app;
        }

        private static async Task ImageMounter(DeviceState state, Stream stream, CancellationToken cancellationToken)
        {
            byte[] receivedSignature = null;

            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSDictionary request)
            {
                switch (GetString(request, "Command"))
                {
                    case "LookupImage":
                        var signatures = state.MountedImageSignature == null ? new NSArray() : new NSArray(new NSData(state.MountedImageSignature));
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "ImageSignature", signatures }, { "Status", "Complete" } });
                        break;

                    case "ReceiveBytes":
                        int size = ((NSNumber)request["ImageSize"]).ToInt();
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "ReceiveBytesAck" } });
                        byte[] image = await DeviceStandIn.ReadExactly(stream, size, cancellationToken).ConfigureAwait(false);
                        if (image == null)
                        {
                            return;
                        }

                        receivedSignature = ((NSData)request["ImageSignature"]).Bytes;
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        break;

                    // The signature is only compared byte for byte with the one sent in
                    // ReceiveBytes, and ImageType is ignored, whereas a device's image mounter
                    // verifies the signature of the image itself.
                    case "MountImage":
                        byte[] signature = (request.ObjectForKey("ImageSignature") as NSData)?.Bytes;
                        if (state.MountedImageSignature != null)
                        {
                            DeviceStandIn.WritePlist(stream, new NSDictionary { { "Error", "ImageMountFailed" }, { "DetailedError", "A developer image is already mounted." } });
                        }
                        else if (receivedSignature == null || signature == null || !signature.SequenceEqual(receivedSignature))
                        {
                            DeviceStandIn.WritePlist(stream, new NSDictionary { { "Error", "ImageMountFailed" }, { "DetailedError", "The signature does not match the uploaded image." } });
                        }
                        else
                        {
                            state.MountedImageSignature = signature;
                            state.Log("MobileStorageMounter", "Mounted the developer disk image.");
                            DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        }

                        break;

                    case "Hangup":
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Complete" } });
                        return;

                    default:
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Error", "UnknownCommand" } });
                        break;
                }
            }
        }

        private static async Task Screenshot(DeviceState state, Stream stream, CancellationToken cancellationToken)
        {
            DeviceStandIn.WritePlist(stream, new NSArray(new NSString("DLMessageVersionExchange"), new NSNumber(300), new NSNumber(0)), binary: true);

            if (!(await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSArray exchange)
                || exchange.Count < 2 || exchange[1].ToString() != "DLVersionsOk")
            {
                return;
            }

            DeviceStandIn.WritePlist(stream, new NSArray(new NSString("DLMessageDeviceReady")), binary: true);

            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSArray message && message.Count > 0)
            {
                if (message[0].ToString() != "DLMessageProcessMessage" || message.Count < 2 || GetString(message[1] as NSDictionary, "MessageType") != "ScreenShotRequest")
                {
                    return;
                }

                var reply = new NSDictionary { { "MessageType", "ScreenShotReply" }, { "ScreenShotData", new NSData(state.Screen) } };
                DeviceStandIn.WritePlist(stream, new NSArray(new NSString("DLMessageProcessMessage"), reply), binary: true);
            }
        }

        private static async Task SpringBoard(DeviceState state, Stream stream, CancellationToken cancellationToken)
        {
            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSDictionary request)
            {
                // Only getInterfaceOrientation is answered; springboardservices commands such as
                // getIconState and getIconPNGData get UnknownCommand here.
                var reply = GetString(request, "command") == "getInterfaceOrientation"
                    ? new NSDictionary { { "interfaceOrientation", state.Orientation } }
                    : new NSDictionary { { "Error", "UnknownCommand" } };
                DeviceStandIn.WritePlist(stream, reply, binary: true);
            }
        }

        private static async Task Syslog(DeviceState state, Stream stream, CancellationToken cancellationToken)
        {
            void Write(string line)
            {
                byte[] data = Encoding.UTF8.GetBytes(line + "\0");
                lock (stream)
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            EventHandler<string> handler = (sender, line) =>
            {
                try
                {
                    Write(line);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            };

            state.SyslogLine += handler;
            try
            {
                foreach (var line in state.GetSyslog())
                {
                    Write(line);
                }

                // The client only reads; the relay runs until it closes the connection.
                while (await stream.ReadAsync(new byte[64], 0, 64, cancellationToken).ConfigureAwait(false) > 0)
                {
                }
            }
            finally
            {
                state.SyslogLine -= handler;
            }
        }

        private static async Task Diagnostics(DeviceStandIn standIn, Stream stream, CancellationToken cancellationToken)
        {
            while (await DeviceStandIn.ReadPlist(stream, cancellationToken).ConfigureAwait(false) is NSDictionary request)
            {
                switch (GetString(request, "Request"))
                {
                    case "Goodbye":
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Success" } });
                        return;

                    case "Restart":
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "Success" } });
                        standIn.State.Log("kernel", "restarting");
                        _ = standIn.Reattach();
                        break;

                    default:
                        DeviceStandIn.WritePlist(stream, new NSDictionary { { "Status", "UnknownRequest" } });
                        break;
                }
            }
        }
    }
}
