using Dalrilor.Common.Licensing;
using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Vnc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The plumbing shared by device providers: the identifier (from the <see cref="System.Runtime.InteropServices.GuidAttribute"/>
    /// of the provider's class), the device collection, which is created on first use, the licence,
    /// and the members a provider may leave out.
    /// </summary>
    public abstract class DeviceProviderBase : IDeviceProvider, IDisposable
    {
        private readonly object devicesLock = new object();
        private ObservableDeviceCollection devices;
        private bool disposed;

        /// <inheritdoc/>
        public event EventHandler DevicesCreated;

        /// <inheritdoc/>
        public LicenseInformation License { get; set; }

        /// <inheritdoc/>
        public abstract string Name { get; }

        /// <inheritdoc/>
        public Guid Id => this.GetType().GUID;

        /// <summary>
        /// Gets the devices of this provider. The collection is created, filled and announced
        /// through <see cref="DevicesCreated"/> the first time it is asked for.
        /// </summary>
        public ObservableCollection<IDevice> Devices
        {
            get
            {
                this.EnsureNotDisposed();

                lock (this.devicesLock)
                {
                    if (this.devices == null)
                    {
                        var collection = this.CreateDeviceCollection();
                        collection.Initialize();
                        this.devices = collection;
                        this.OnDeviceCollectionCreated();
                    }

                    return this.devices;
                }
            }
        }

        /// <inheritdoc/>
        public virtual bool CanStopStartDevices => false;

        /// <inheritdoc/>
        public virtual bool SupportsDeviceAutomation => true;

        /// <inheritdoc/>
        public abstract Task InstallApp(IDevice device, IApplication app, bool reinstall, IProgress<int> progress, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void RefreshDevices();

        /// <inheritdoc/>
        public abstract Task StartApp(IDevice device, IDeployedApp app, IEnumerable<string> arguments, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task ClearAppSettings(IDevice device, IApplication app, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task UninstallApp(IDevice device, IApplication app, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task Reboot(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task<EndPoint> StartPortForwarding(IDevice device, int devicePort);

        /// <inheritdoc/>
        public abstract void StopPortForwarding(IDevice device, int devicePort, int localPort);

        /// <inheritdoc/>
        public abstract Task UpdateLocationServices(IDevice device, LocationService[] locationServices, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task<byte[]> TakeScreenshot(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract IScreenshotFeed GetScreenshotFeed(IDevice device);

        /// <inheritdoc/>
        public abstract VncConnection GetVncConnection(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task<IApplicationVersion> GetApplicationVersion(IDevice device, string packageName, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract string GetHash(IDevice device, HashAlgorithm algorithm, string path);

        /// <inheritdoc/>
        public abstract Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool includeSystemApplications, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task GetInstalledApplication(IDevice device, IDeployedApp app, Stream stream, IProgress<int> progress, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract bool IsPortOpen(IDevice device, int devicePort);

        /// <inheritdoc/>
        public abstract IEnumerable<string> GetNetworkInterfaces(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract IEnumerable<NetworkInterfaceStatistic> GetNetworkInterfaceStatistics(IDevice device, string @interface, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract IEnumerable<RunningProcess> ListProcesses(IDevice device);

        /// <inheritdoc/>
        public abstract Task RefreshScreenProperties(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task GrantPermissions(IDevice device, IApplication app);

        /// <inheritdoc/>
        public abstract IBatteryInformation GetBatteryInformation(IDevice device);

        /// <inheritdoc/>
        public abstract IEnumerable<IDiskInformation> GetDiskInformation(IDevice device);

        /// <inheritdoc/>
        public abstract Dictionary<string, object> GetDeviceSettings(IDevice device, string domain);

        /// <inheritdoc/>
        public abstract object GetDeviceSetting(IDevice device, string domain, string key);

        /// <inheritdoc/>
        public abstract void SetDeviceSetting(IDevice device, string domain, string key, string value);

        /// <inheritdoc/>
        public abstract Task<IDeviceLogClient> GetLogClient(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task<EndPoint> GetDeviceAutomationEndPoint(IDevice device, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract Task SetLocation(IDevice device, double latitude, double longitude, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public virtual Task StartDeviceAsync(IDevice device, CancellationToken cts)
        {
            throw new NotSupportedException($"The {this.Name} provider cannot start devices.");
        }

        /// <inheritdoc/>
        public virtual Task StopDeviceAsync(IDevice device, CancellationToken token)
        {
            throw new NotSupportedException($"The {this.Name} provider cannot stop devices.");
        }

        /// <inheritdoc/>
        public Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, CancellationToken cancellationToken)
        {
            return this.GetInstalledApplications(device, false, cancellationToken);
        }

        /// <summary>
        /// Gets the application with the given app id among all applications installed on a device,
        /// system applications included; <see langword="null"/> if it is not installed.
        /// </summary>
        public virtual async Task<IDeployedApp> GetInstalledApplication(IDevice device, string packageName, CancellationToken cancellationToken)
        {
            var applications = await this.GetInstalledApplications(device, true, cancellationToken).ConfigureAwait(false);
            return applications.FirstOrDefault(a => a.AppId == packageName);
        }

        /// <inheritdoc/>
        public virtual Task KillProcess(IDevice device, int processId, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The {this.Name} provider cannot kill processes.");
        }

        /// <inheritdoc/>
        public virtual Task<string> GetRunningAppId(IDevice device, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The {this.Name} provider cannot tell the running application.");
        }

        /// <inheritdoc/>
        public virtual IEnumerable<DeviceStatistic> GetDeviceStatistics(IDevice device, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The {this.Name} provider does not collect device statistics.");
        }

        /// <inheritdoc/>
        public virtual IEnumerable<object> GetEnergyLog(IDevice device, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The {this.Name} provider does not keep an energy log.");
        }

        /// <inheritdoc/>
        public virtual IEnumerable<object> Record(IDevice device, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The {this.Name} provider cannot record.");
        }

        /// <summary>
        /// Blocks until the device collection has been created and filled for the first time.
        /// </summary>
        public void WaitForDevicesCreated()
        {
            _ = this.Devices;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the collection which holds the devices of this provider.
        /// </summary>
        /// <returns>
        /// A new, not yet initialized, device collection.
        /// </returns>
        protected abstract ObservableDeviceCollection CreateDeviceCollection();

        /// <summary>
        /// Called once the device collection has been created and filled; raises <see cref="DevicesCreated"/>.
        /// </summary>
        protected virtual void OnDeviceCollectionCreated()
        {
            this.DevicesCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Throws when <paramref name="device"/> is not a device this provider can handle.
        /// </summary>
        /// <param name="device">
        /// The device to check.
        /// </param>
        protected abstract void ValidateDevice(IDevice device);

        /// <summary>
        /// Releases the device collection.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> when called from <see cref="Dispose()"/>.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                this.devices?.Dispose();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Throws an <see cref="ObjectDisposedException"/> once this provider has been disposed.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }
    }
}
