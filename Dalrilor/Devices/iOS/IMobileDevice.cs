/*
 * Declares an iOS device wrapper that exposes its native handle, name, product version and
 * property list, plus its screen resolution and a lockdown client.
 */
using iMobileDevice.iDevice;
using System;
using System.Drawing;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents a connected iOS device.
    /// </summary>
    public interface IMobileDevice : IDisposable
    {
        iDeviceHandle Handle { get; }

        string Name { get; }

        Version ProductVersion { get; }

        DevicePropertyList DeviceProperties { get; }

        Rectangle GetResolution();

        ILockdownClient GetLockdownClient();
    }
}
