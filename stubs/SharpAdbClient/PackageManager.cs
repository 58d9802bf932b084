// Stands in for the SharpAdbClient library (not served by NuGet): the device commands built on the
// shell — package manager, process list and the shell-command extension.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SharpAdbClient.DeviceCommands
{
    /// <summary>
    /// A package manager command failed.
    /// </summary>
    public class PackageInstallationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageInstallationException"/> class.
        /// </summary>
        /// <param name="message">The reason the package manager gave.</param>
        public PackageInstallationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The version of an installed package.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Gets or sets the version code.
        /// </summary>
        public int VersionCode { get; set; }

        /// <summary>
        /// Gets or sets the version name.
        /// </summary>
        public string VersionName { get; set; }
    }

    /// <summary>
    /// A process running on a device.
    /// </summary>
    public class AndroidProcess
    {
        /// <summary>
        /// Gets or sets the process name (the kernel's command name).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        public int ProcessId { get; set; }
    }

    /// <summary>
    /// The package manager of a device, through the <c>pm</c> and <c>dumpsys</c> commands.
    /// </summary>
    public class PackageManager
    {
        /// <summary>
        /// The client of the adb server.
        /// </summary>
        private readonly IAdbClient client;

        /// <summary>
        /// The device.
        /// </summary>
        private readonly DeviceData device;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageManager"/> class and lists the
        /// installed packages.
        /// </summary>
        /// <param name="client">The client of the adb server.</param>
        /// <param name="device">The device.</param>
        /// <param name="thirdPartyOnly"><c>true</c> to list only the packages the user installed.</param>
        /// <param name="syncServiceFactory">
        /// Accepted for the callers that pass one; the commands here need only the shell.
        /// </param>
        public PackageManager(IAdbClient client, DeviceData device, bool thirdPartyOnly = false, Func<IAdbClient, DeviceData, ISyncService> syncServiceFactory = null)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.device = device ?? throw new ArgumentNullException(nameof(device));

            // Lines are "package:<apk path>=<name>"; the path itself may hold '='.
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            client.ExecuteRemoteCommand(thirdPartyOnly ? "pm list packages -f -3" : "pm list packages -f", device, receiver);

            foreach (string line in receiver.ToString().Split('\n').Select(l => l.Trim()))
            {
                int equals = line.LastIndexOf('=');

                if (line.StartsWith("package:", StringComparison.Ordinal) && equals > 0)
                {
                    this.Packages[line.Substring(equals + 1)] = line.Substring(8, equals - 8);
                }
            }
        }

        /// <summary>
        /// Gets the installed packages: name to APK path.
        /// </summary>
        public Dictionary<string, string> Packages { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Uninstalls a package (<c>pm uninstall</c>).
        /// </summary>
        /// <param name="packageName">The package name.</param>
        public void UninstallPackage(string packageName)
        {
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            this.client.ExecuteRemoteCommand($"pm uninstall {packageName}", this.device, receiver);

            string output = receiver.ToString().Trim();

            if (!output.Contains("Success", StringComparison.Ordinal))
            {
                throw new PackageInstallationException(output);
            }
        }

        /// <summary>
        /// Gets the version of an installed package from <c>dumpsys package</c>.
        /// </summary>
        /// <param name="packageName">The package name.</param>
        /// <returns>The version, or <c>null</c> when the output holds no version code.</returns>
        public VersionInfo GetVersionInfo(string packageName)
        {
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            this.client.ExecuteRemoteCommand($"dumpsys package {packageName}", this.device, receiver);

            string output = receiver.ToString();
            Match code = Regex.Match(output, @"versionCode=(\d+)");

            if (!code.Success)
            {
                return null;
            }

            Match name = Regex.Match(output, @"versionName=(.*)");

            return new VersionInfo
            {
                VersionCode = int.Parse(code.Groups[1].Value, CultureInfo.InvariantCulture),
                VersionName = name.Success ? name.Groups[1].Value.Trim() : null,
            };
        }
    }

    /// <summary>
    /// Device commands on an <see cref="IAdbClient"/>.
    /// </summary>
    public static class AdbCommandExtensions
    {
        /// <summary>
        /// Runs a shell command on the device and waits until it ends.
        /// </summary>
        /// <param name="client">The client of the adb server.</param>
        /// <param name="device">The device.</param>
        /// <param name="command">The command.</param>
        /// <param name="receiver">Receives the output.</param>
        public static void ExecuteShellCommand(this IAdbClient client, DeviceData device, string command, IShellOutputReceiver receiver)
        {
            client.ExecuteRemoteCommand(command, device, receiver);
        }

        /// <summary>
        /// Lists the processes of the device from <c>/proc/&lt;pid&gt;/stat</c>
        /// (<c>pid (name) state …</c>).
        /// </summary>
        /// <param name="client">The client of the adb server.</param>
        /// <param name="device">The device.</param>
        /// <returns>The processes.</returns>
        public static IEnumerable<AndroidProcess> ListProcesses(this IAdbClient client, DeviceData device)
        {
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            client.ExecuteRemoteCommand("cat /proc/[0-9]*/stat", device, receiver);

            List<AndroidProcess> processes = new List<AndroidProcess>();

            foreach (string line in receiver.ToString().Split('\n'))
            {
                // The name sits in parentheses and may itself hold spaces or parentheses.
                int open = line.IndexOf(" (", StringComparison.Ordinal);
                int close = line.LastIndexOf(')');

                if (open > 0 && close > open && int.TryParse(line.Substring(0, open), NumberStyles.None, CultureInfo.InvariantCulture, out int pid))
                {
                    processes.Add(new AndroidProcess { ProcessId = pid, Name = line.Substring(open + 2, close - open - 2) });
                }
            }

            return processes;
        }
    }
}
