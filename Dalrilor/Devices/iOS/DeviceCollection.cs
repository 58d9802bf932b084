namespace Dalrilor.Devices.iOS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;

    /// <summary>
    /// Represents a collection of iOS devices.
    /// </summary>
    internal class DeviceCollection : ObservableDeviceCollection
    {
        /// <summary>
        /// This object exists so we can lock on it in <see cref="OnDeviceAdded(object, DeviceEventArgs)"/> and
        /// <see cref="OnDeviceRemoved(object, DeviceEventArgs)"/>. <see cref="Refresh"/> is the only method
        /// that is allowed to run at the same time (so it doesn't have to lock.)
        /// </summary>
        private readonly object devicesLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCollection"/> class. You can use this class
        /// to interact with iOS devices connected to this computer.
        /// </summary>
        /// <param name="provider">
        /// The device provider that created this device collection.
        /// </param>
        public DeviceCollection(DeviceProvider provider)
        : base(provider)
        {
            // The collection is filled before the handlers are attached. OnDeviceAdded skips any
            // UDID already present, so a later notification for a device that Refresh already
            // added changes nothing.
            this.Refresh();
            this.ProviderTyped.MobileDeviceManager.DeviceAdded += this.OnDeviceAdded;
            this.ProviderTyped.MobileDeviceManager.DeviceRemoved += this.OnDeviceRemoved;
        }

        /// <summary>
        /// Gets the device provider that provides this device collection.
        /// </summary>
        public DeviceProvider ProviderTyped => (DeviceProvider)this.Provider;

        /// <summary>
        /// Retrieves the type of CPU used by the device, based on the architecture name reported by libimobiledevice.
        /// </summary>
        /// <param name="cpuArchitecture">
        /// The CPU architecture, as returned by libimobiledevice.
        /// </param>
        /// <returns>
        /// A <see cref="CpuType"/> value that represents the CPU type.
        /// </returns>
        public static CpuType GetCpuType(string cpuArchitecture)
        {
            if (cpuArchitecture == null)
            {
                throw new ArgumentNullException(nameof(cpuArchitecture));
            }

            // The comparisons ignore case. "ARM", "ARM64" and "arm64e" must match in full. Only
            // ARMv7 names are matched by prefix.
            if (string.Equals(cpuArchitecture, "ARM", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.Arm;
            }

            // Any name that starts with ARMv7, such as "ARMv7s", maps to ArmV7.
            if (cpuArchitecture.StartsWith("ARMV7", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ArmV7;
            }

            if (string.Equals(cpuArchitecture, "ARM64", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.Arm64;
            }

            if (string.Equals(cpuArchitecture, "arm64e", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.Arm64e;
            }

            // An unknown name makes CreateDevice throw. Refresh and OnDeviceAdded catch this and
            // log it, so that device is never added.
            throw new ArgumentOutOfRangeException($"Unknown CPU architecture: {cpuArchitecture}.");
        }

        /// <summary>
        /// Queries the list of available device and updates the <see cref="DeviceCollection"/> if needed.
        /// </summary>
        public void Refresh()
        {
            // Throws once the collection is disposed.
            this.EnsureNotDisposed();

            DeviceProviderEventSource.Instance.RefreshingDeviceList();

            // This result is enumerated several times below and is disposed at the end of the
            // method.
            var devices = this.ProviderTyped.MobileDeviceManager.List();
            DeviceProviderEventSource.Instance.FoundDevices(devices.Count());

            lock (this.devicesLock)
            {
                // An entry is matched by SerialNumber, while the event handlers match by UniqueId.
                // CreateDevice sets both to the UDID, so the two checks agree.
                var newDevices = devices.Where(newDevice => !this.Any(d => d.SerialNumber == newDevice.DeviceProperties.UniqueDeviceID)).ToArray();
                // Both sets are copied to arrays before Add and Remove change the collection they
                // were computed from.
                var removedDevices = this.Where(oldDevice => !devices.Any(d => d.DeviceProperties.UniqueDeviceID == oldDevice.SerialNumber)).ToArray();

                DeviceProviderEventSource.Instance.FoundNewAndOldDevices(newDevices.Count(), removedDevices.Count());

                // Add new devices

                foreach (var device in newDevices)
                {
                    // A failure for one device is logged and does not stop the others from being
                    // added.
                    try
                    {
                        // Checked again because the list may hold the same UDID twice, and the
                        // first copy has already been added by now.
                        if (!this.Any(d => d.SerialNumber == device.DeviceProperties.UniqueDeviceID))
                        {
                            DeviceProviderEventSource.Instance.AddingDevice(device.DeviceProperties.UniqueDeviceID);
                            var dev = this.CreateDevice(device);
                            this.Add(dev);
                        }
                    }
                    catch (Exception ex)
                    {
                        DeviceCollectionEventSource.Instance.DeviceRefreshAddFailed(device.DeviceProperties.UniqueDeviceID, ex.Message);
                    }
                }

                // Remove old devices

                foreach (var device in removedDevices)
                {
                    try
                    {
                        DeviceProviderEventSource.Instance.RemovingDevice(device.SerialNumber);
                        this.Remove(device);
                    }
                    catch (Exception ex)
                    {
                        DeviceCollectionEventSource.Instance.DeviceRefreshRemoveFailed(device.UniqueId, ex.Message);
                    }
                }
            }

            // Dispose the IDevice objects returned by the list call
            foreach (var device in devices)
            {
                // Each iOSDevice opens its own handle through Get in CreateDevice, so nothing
                // added above refers to these listed objects. A failure here is logged and the
                // rest are still disposed.
                try
                {
                    device.Dispose();
                }
                catch (Exception ex)
                {
                    DeviceCollectionEventSource.Instance.DeviceRefreshDisposeFailed(device.DeviceProperties.UniqueDeviceID, ex.Message);
                }
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Every entry added in this class comes from CreateDevice. An entry of any other type
            // would make this cast throw InvalidCastException.
            foreach (iOSDevice device in this)
            {
                device.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Invoked when a device has been added to libimobiledevice.
        /// </summary>
        /// <param name="sender">
        /// Not used.
        /// </param>
        /// <param name="e">
        /// The changed device.
        /// </param>
        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            lock (this.devicesLock)
            {
                // A repeated notification for a device that is already listed does nothing.
                if (!this.Any(d => d.UniqueId == e.Udid))
                {
                    // Errors are logged instead of thrown, so they do not reach the code that
                    // raised the event.
                    try
                    {
                        // This handle is disposed after CreateDevice returns. The new device keeps
                        // the separate handle that CreateDevice obtains for NativeDevice.
                        using (var nativeDevice = this.ProviderTyped.MobileDeviceManager.Get(e.Udid))
                        {
                            var device = this.CreateDevice(nativeDevice);

                            DeviceProviderEventSource.Instance.AddingDevice(nativeDevice.DeviceProperties.UniqueDeviceID);
                            this.Add(device);
                        }
                    }
                    catch (DeviceNotFoundException ex)
                    {
                        // The device could not be found.
                        DeviceCollectionEventSource.Instance.DeviceAddedNotFound(e.Udid, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Could not connect to the device.
                        DeviceCollectionEventSource.Instance.DeviceAddedFailed(e.Udid, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when a device is removed from libimobiledevice.
        /// </summary>
        /// <param name="sender">
        /// Not used.
        /// </param>
        /// <param name="e">
        /// The changed device.
        /// </param>
        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            lock (this.devicesLock)
            {
                // All entries with this UDID are removed, and none if it is unknown. The copy to
                // an array allows Remove to run while looping.
                foreach (var device in this.Where(device => device.UniqueId == e.Udid).ToArray())
                {
                    DeviceProviderEventSource.Instance.RemovingDevice(device.SerialNumber);
                    this.Remove(device);
                }
            }
        }

        /// <summary>
        /// Create a new <see cref="IDevice"/> object based on the specified <paramref name="device"/>.
        /// </summary>
        /// <param name="device">
        /// A libimobiledevice device.
        /// </param>
        /// <returns>
        /// The associated <see cref="IDevice"/>.
        /// </returns>
        private IDevice CreateDevice(IMobileDevice device)
            => new iOSDevice
            {
                SerialNumber = device.DeviceProperties.UniqueDeviceID,
                UniqueId = device.DeviceProperties.UniqueDeviceID,
                Manufacturer = "Apple",
                Model = device.DeviceProperties.ProductType,
                Name = device.Name,
                ProviderId = this.Provider.Id,
                State = DeviceState.Connected,
                Resolution = device.GetResolution(),
                Type = DeviceType.Device,
                Configuration = new DeviceConfiguration
                {
                    CpuType = DeviceCollection.GetCpuType(device.DeviceProperties.CPUArchitecture),
                    OperatingSystem = MobileOperatingSystem.iOS,
                    OperatingSystemVersion = device.ProductVersion
                },
                NativeDevice = this.ProviderTyped.MobileDeviceManager.Get(device.DeviceProperties.UniqueDeviceID)
            };
    }
}
