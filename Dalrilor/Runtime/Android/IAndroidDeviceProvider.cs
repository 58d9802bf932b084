/*
 * Extends IDeviceProvider with Android operations for shell commands, device properties, files,
 * sockets, port forwarding, screen input, process control and app installation. Every member
 * except the two ConnectTo overloads takes the target IDevice as its first argument. The
 * asynchronous members return tasks, and most of them also accept a CancellationToken.
 */
using Dalrilor.Common;
using Dalrilor.Primitives;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.Android
{
    public interface IAndroidDeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// Returns all of the command output as one string, while the overload below passes the
        /// output to lineReceiver instead.
        /// </summary>
        Task<string> ExecuteShellCommand(IDevice device, string command, CancellationToken cancellationToken);

        Task ExecuteShellCommand(IDevice device, string command, Action<string> lineReceiver, CancellationToken cancellationToken);

        string GetProperty(IDevice device, string propertyName);
        string GetEnvironmentVariable(IDevice device, string environmentVariableName);
        IEnumerable<NetstatRow> GetNetworkStatistics(IDevice device);
        string GetPackagePath(IDevice device, string packageName);

        IEnumerable<string> GetUnixSocketPaths(IDevice device);

        Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool thirdPartyOnly, bool includeTestServers, CancellationToken cancellationToken);

        /// <summary>
        /// Neither forwarding method accepts a CancellationToken, and each returns an EndPoint for
        /// the given device socket.
        /// </summary>
        Task<EndPoint> StartPortForwarding(IDevice device, string deviceSocket);

        Task<EndPoint> StartReversePortForwarding(IDevice device, string deviceSocket);

        void DeleteFileIfExists(IDevice device, string path);

        bool FileExists(IDevice device, string path);

        /// <summary>
        /// If timeOut is omitted it defaults to 3000, the same default that WaitForSocketExists
        /// uses.
        /// </summary>
        Task WaitForFileExists(IDevice device, string path, CancellationToken ct, int timeOut = 3000);

        Task WaitForSocketExists(IDevice device, string socket, CancellationToken ct, int timeOut = 3000);

        Task<IEnumerable<string>> FindSockets(IDevice device, string socketPattern, CancellationToken ct);

        string GetFileContents(IDevice device, string path);

        void CreateDirectory(IDevice device, string directory, string permission);

        void Tap(IDevice device, int x, int y);

        void Back(IDevice device);

        void Type(IDevice device, string text);

        void ConnectTo(DnsEndPoint address);

        void ConnectTo(IPEndPoint address);

        Task ForceStop(IDevice device, RunningProcess process, CancellationToken cancellationToken);

        void PushFile(IDevice device, Stream stream, string path, int permissions);

        /// <summary>
        /// Takes an ApkPackage that is already parsed, plus an identifier, a modification time and
        /// a progress reporter, whereas InstallIfNewer takes a raw stream.
        /// </summary>
        void Install(IDevice device, Common.Android.ApkPackage application, Guid apkIdentifier, DateTime modified, IProgress<int> progress);

        Task InstallIfNewer(IDevice device, Stream stream, CancellationToken cancellationToken);
    }
}
