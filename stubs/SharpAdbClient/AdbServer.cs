// Stands in for the SharpAdbClient library (not served by NuGet): starting the local adb server
// from an adb binary when it does not run (host:version, host:kill, `adb start-server`).

using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    /// <summary>
    /// What <see cref="AdbServer.StartServer"/> did.
    /// </summary>
    public enum StartServerResult
    {
        /// <summary>A server was running already and was kept.</summary>
        AlreadyRunning,

        /// <summary>No server was running; one was started.</summary>
        Started,

        /// <summary>A server older than the adb binary was stopped and a new one started.</summary>
        RestartedOutdatedDaemon,
    }

    /// <summary>
    /// The adb server on this computer, at its conventional local end point 127.0.0.1:5037.
    /// </summary>
    public class AdbServer
    {
        /// <summary>
        /// The end point of the local adb server.
        /// </summary>
        private static readonly EndPoint LocalEndPoint = new IPEndPoint(IPAddress.Loopback, 5037);

        /// <summary>
        /// The adb binary whose version <see cref="binaryVersion"/> holds.
        /// </summary>
        private string versionedPath;

        /// <summary>
        /// The protocol version of the adb binary at <see cref="versionedPath"/>.
        /// </summary>
        private int binaryVersion;

        /// <summary>
        /// Gets the local adb server.
        /// </summary>
        public static AdbServer Instance { get; } = new AdbServer();

        /// <summary>
        /// Makes sure the local adb server runs.
        /// </summary>
        /// <param name="adbPath">The adb binary; may be <c>null</c> when the server runs already.</param>
        /// <param name="restartServerIfNewer">
        /// <c>true</c> to replace a running server that is older than the binary.
        /// </param>
        /// <returns>What was done.</returns>
        public StartServerResult StartServer(string adbPath, bool restartServerIfNewer)
        {
            int? serverVersion = GetServerVersion();

            if (serverVersion != null && (!restartServerIfNewer || string.IsNullOrEmpty(adbPath)))
            {
                return StartServerResult.AlreadyRunning;
            }

            if (string.IsNullOrEmpty(adbPath))
            {
                throw new AdbException("The adb server does not run and no adb binary is set to start it.");
            }

            if (serverVersion != null)
            {
                if (serverVersion >= this.GetBinaryVersion(adbPath))
                {
                    return StartServerResult.AlreadyRunning;
                }

                using (AdbSocket socket = new AdbSocket(LocalEndPoint))
                {
                    socket.Request("host:kill");
                }

                RunAdb(adbPath, "start-server");
                return StartServerResult.RestartedOutdatedDaemon;
            }

            RunAdb(adbPath, "start-server");
            return StartServerResult.Started;
        }

        /// <summary>
        /// Asks the server for its version (<c>host:version</c>, 4 hex digits).
        /// </summary>
        /// <returns>The version, or <c>null</c> when no server answers.</returns>
        private static int? GetServerVersion()
        {
            try
            {
                using (AdbSocket socket = new AdbSocket(LocalEndPoint))
                {
                    socket.Request("host:version");
                    return int.Parse(socket.ReadString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the adb binary and waits for it to end.
        /// </summary>
        /// <returns>Its standard output.</returns>
        private static string RunAdb(string adbPath, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(adbPath, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new AdbException($"'{adbPath} {arguments}' failed ({process.ExitCode}): {error}");
                }

                return output;
            }
        }

        /// <summary>
        /// Gets the protocol version of the adb binary from <c>adb version</c>
        /// (<c>Android Debug Bridge version 1.0.41</c> gives 41).
        /// </summary>
        private int GetBinaryVersion(string adbPath)
        {
            lock (this)
            {
                if (this.versionedPath != adbPath)
                {
                    Match match = Regex.Match(RunAdb(adbPath, "version"), @"version \d+\.\d+\.(\d+)");

                    if (!match.Success)
                    {
                        throw new AdbException($"'{adbPath} version' did not tell its version.");
                    }

                    this.binaryVersion = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    this.versionedPath = adbPath;
                }

                return this.binaryVersion;
            }
        }
    }
}
