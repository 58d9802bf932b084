/*
 * Extension methods on DeviceData that run ADB shell commands and sync-service calls for package,
 * permission, property, display and file operations. Shell commands are built as strings, with
 * every caller-supplied path, name or permission wrapped by QuoteShellArgument, and run through
 * IAdbClient with a receiver that collects the output. Most commands are logged along with that
 * output. File checks open a new ISyncService from the factory and dispose it when done.
 * DeleteFileIfExists, CreateDirectory and ChMod call Exists, and sometimes IsDirectory, first, so
 * one call can open several sync connections before its shell command runs.
 */
using Dalrilor.Common.Android;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android
{
    internal static class DeviceExtensions
    {
        /// <summary>
        /// Builds a PackageManager that uses the bridge's sync factory and checks its package map
        /// for the exact name.
        /// </summary>
        public static bool IsPackageInstalled(this DeviceData device, IAndroidDebugBridgeClient client, string packageName)
        {
            PackageManager packageManager = new PackageManager(
                client.Client,
                device,
                false,
                (c, d) => client.SyncServiceFactory(d));

            return packageManager.Packages.ContainsKey(packageName);
        }

        // This method based on https://android.googlesource.com/platform/system/core.git/+/73b5981d82c028a6a8244c0311a90bb08e3c022a/adb/commandline.cpp (install_app_legacy), retrieved July 4th 2017.
        // Ported to C#, adapted for current AndroidDebugBridgeClient implementation
        public static void InstallRemotePackageUnsafe(this DeviceData device, Version platformVersion, IAdbClient client, string remoteFilePath, bool reinstall)
        {
            InstallReceiver output = new InstallReceiver();

            // The -g flag (grant runtime permissions) is added only from Android 6. For example,
            // platform 7.1 with reinstall gives pm install -t -g -r '/data/local/tmp/app.apk'.
            string grantString = platformVersion.Major >= 6 ? "-g " : string.Empty;
            string reinstallString = reinstall ? "-r " : string.Empty;
            string command = string.Format($"pm install -t {grantString}{reinstallString}{QuoteShellArgument(remoteFilePath)}");

            client.ExecuteRemoteCommand(command, device, output);

            LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, output.ErrorMessage);

            // Any error text captured by the receiver becomes a PackageInstallationException,
            // after it has been logged.
            if (!string.IsNullOrEmpty(output.ErrorMessage))
            {
                throw new PackageInstallationException(output.ErrorMessage);
            }
        }

        public static Task GrantPermissions(this DeviceData device, IAdbClient client, Version osVersion, string packageName, System.Collections.ObjectModel.Collection<UsesPermission> permissions)
        {
            var tasks = new System.Collections.ObjectModel.Collection<Task>();

            foreach (UsesPermission permission in permissions)
            {
                // A permission with no maxSdkVersion is always granted. Otherwise the API level is
                // turned into a version, and the grant runs only when that version is newer than
                // the device's. For example, maxSdkVersion 22 on an Android 7.0 device is skipped.
                if (permission.MaxSdkVersion == null || AndroidVersions.FromApiLevel(int.Parse(permission.MaxSdkVersion)) > osVersion)
                {
                    // Each grant runs as its own task, so grants run concurrently, and the
                    // returned task faults if any grant throws.
                    tasks.Add(Task.Run(() => GrantPermission(device, client, packageName, permission.Name)));
                }
            }

            return Task.WhenAll(tasks);
        }

        public static bool GrantPermission(this DeviceData device, IAdbClient client, string packageName, string permission)
        {
            string command = "pm grant " + QuoteShellArgument(packageName) + " " + QuoteShellArgument(permission);

            ShellOutputReceiver receiver = new ShellOutputReceiver();
            client.ExecuteRemoteCommand(command, device, receiver);
            LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());
            // The result is whether the output contains the text 'Exception'; GrantPermissions
            // discards this value.
            return receiver.ToString().Contains("Exception");
        }

        public static Dictionary<string, string> GetProperties(this DeviceData device, IAdbClient client)
        {
            GetPropReceiver receiver = new GetPropReceiver();
            // Runs getprop by full path and returns the receiver's parsed name-value map; this
            // call is not logged.
            client.ExecuteRemoteCommand("/system/bin/getprop", device, receiver);

            return receiver.Properties;
        }

        public static Dictionary<string, string> GetEnvironmentVariables(this DeviceData device, IAdbClient client)
        {
            EnvironmentVariablesReceiver receiver = new EnvironmentVariablesReceiver();
            // Follows the same pattern as GetProperties, reading printenv output.
            client.ExecuteRemoteCommand("/system/bin/printenv", device, receiver);

            return receiver.EnvironmentVariables;
        }

        internal static Display GetDisplayInformation(this DeviceData device, IAdbClient client)
        {
            var receiver = new ShellOutputReceiver();

            string command = "dumpsys window";
            client.ExecuteRemoteCommand(command, device, receiver);
            LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());

            // Parses window-manager output and takes the first display found; First throws if none
            // is parsed.
            return GraphicsModeParser.GetDisplayInfo(receiver.ToString()).First();
        }

        // Based on http://stackoverflow.com/questions/30259963/download-and-uploading-files-to-from-to-android-device-in-c-sharp, retrieved July 5th 2017.
        // Modified for the SharpAdbClient.
        internal static void PushFile(this DeviceData device, IAndroidDebugBridgeClient client, Stream stream, DateTime modified, string remote, int permissions, IProgress<int> progress)
        {
            // Each push gets its own sync service from the factory and disposes it afterwards; the
            // push cannot be cancelled.
            using (ISyncService service = client.SyncServiceFactory(device))
            {
                service.Push(stream, remote, permissions, modified, progress, CancellationToken.None);
            }
        }

        internal static string GetHash(this DeviceData device, IAdbClient client, string hashUtilPath, string path)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var receiver = new HashReceiver();
            // Hashing is handed to HashReceiver along with the utility path, and its Hash property
            // is returned as is.
            receiver.ReceiveHash(device, client, hashUtilPath, path);

            return receiver.Hash;
        }

        internal static string GetPackagePath(this DeviceData device, IAdbClient client, string packageName)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            PackageManager packageManager = new PackageManager(client, device);

            // Returns the value the package map stores for the package, or null when the package
            // is not listed.
            if (packageManager.Packages.ContainsKey(packageName))
            {
                return packageManager.Packages[packageName];
            }

            return null;
        }

        internal static bool Exists(this DeviceData device, IAndroidDebugBridgeClient client, string path)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            bool exists = false;

            using (ISyncService service = client.SyncServiceFactory(device))
            {
                // A zero file mode from Stat means the path is absent; any mode bits at all mean
                // it exists.
                exists = service.Stat(path).FileMode != 0;
            }

            return exists;
        }

        internal static bool IsDirectory(this DeviceData device, IAndroidDebugBridgeClient client, string path)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            bool directory;

            using (ISyncService service = client.SyncServiceFactory(device))
            {
                // Only the Directory bits of the mode are tested, so a missing path, whose mode is
                // zero, returns false.
                directory = (service.Stat(path).FileMode & SharpAdbClient.UnixFileMode.Directory) == SharpAdbClient.UnixFileMode.Directory;
            }

            return directory;
        }

        internal static void DeleteFileIfExists(this DeviceData device, IAndroidDebugBridgeClient client, string path)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (device.Exists(client, path))
            {
                ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();

                // Directories need rm -r, and -f keeps rm quiet. The output is logged but not
                // checked, so a failed removal raises no error.
                if (device.IsDirectory(client, path))
                {
                    string command = $"rm -r -f {QuoteShellArgument(path)}";
                    client.Client.ExecuteRemoteCommand(command, device, receiver);
                    LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());
                }
                else
                {
                    string command = $"rm -f {QuoteShellArgument(path)}";
                    client.Client.ExecuteRemoteCommand(command, device, receiver);
                    LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());
                }
            }
        }

        internal static void CreateDirectory(this DeviceData device, IAndroidDebugBridgeClient client, string path)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Skipped when anything exists at the path, even a file; mkdir -p also creates missing
            // parent directories.
            if (!device.Exists(client, path))
            {
                ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();

                string command = "mkdir -p " + QuoteShellArgument(path);
                client.Client.ExecuteRemoteCommand(command, device, receiver);
                LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());
            }
        }

        internal static void ChMod(this DeviceData device, IAndroidDebugBridgeClient client, string path, string permissions)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The permissions string is quoted like the path, for example '755', and nothing
            // happens when the path does not exist.
            if (device.Exists(client, path))
            {
                ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();

                string command = $"chmod {QuoteShellArgument(permissions)} {QuoteShellArgument(path)}";
                client.Client.ExecuteRemoteCommand(command, device, receiver);
                LocalDeviceProviderEventSource.Instance.ShellOperation(device.ToString(), command, receiver.ToString());
            }
        }

        private static string QuoteShellArgument(string value)
        {
            // Wraps the value in single quotes and turns each embedded quote into '\'' so the
            // shell reads it literally. For example, it's becomes 'it'\''s', and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
