using Dalrilor.Primitives;
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Provides an SDK for working with Android devices.
    /// </summary>
    /// <remarks>
    /// This SDK is based on a C# ADB implementation,
    /// and is fully compatible with standard ADB servers.
    /// </remarks>
    internal interface IAndroidDebugBridgeClient : IDisposable
    {
        /// <summary>
        /// A <see cref="AdbServer"/> RestartedEvent is fired when the AdbServer RestartedEvent is fired
        /// for the current adb process.
        /// </summary>
        event EventHandler AdbRestarted;

        /// <summary>
        /// AdbServerDeviceConnected is executed when a device is connected to the current system.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceConnected;

        /// <summary>
        /// Occurs when an Android device is disconnected from the current system.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        /// <summary>
        /// Occurs when an Android device changes from the current system.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceChanged;

        /// <summary>
        /// Gets the <see cref="AdbClient"/> that can be used to communicate with
        /// the current adb instance.
        /// </summary>
        IAdbClient Client { get; }

        /// <summary>
        /// Gets the <see cref="SyncServiceFactory"/> that can be used to communicate with
        /// the current adb instance.
        /// </summary>
        Func<DeviceData, ISyncService> SyncServiceFactory { get; }

        /// <summary>
        /// Registers to receive events from the Android Debug Service.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters receiving Android Debug Service events.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Connects to a remote host.
        /// </summary>
        /// <param name="address">
        /// A <see cref="IPEndPoint"/> that represents the address of the remote host.
        /// </param>
        void ConnectTo(IPEndPoint address);

        /// <summary>
        /// Connects to a remote host.
        /// </summary>
        /// <param name="address">
        /// A <see cref="DnsEndPoint"/> that represents the address of the remote host.
        /// </param>
        void ConnectTo(DnsEndPoint address);

        /// <summary>
        /// Gets a list of the Android devices currently connected to this device.
        /// </summary>
        /// <returns>
        /// A list of the Android devices currently connected to this device.
        /// </returns>
        IEnumerable<DeviceData> GetDevices();
    }
}
